namespace Jalmevo.Shared.Contracts
{
    /// <summary>
    /// Defines contract serializer
    /// </summary>
    public interface IContractSerializer
    {
        /// <summary>
        /// Serializes the contract to bytes
        /// </summary>
        /// <typeparam name="T">Contract type</typeparam>
        /// <param name="contract">Contract to serialize</param>
        /// <returns>Serialized contract</returns>
        byte[] Serialize<T>(T contract);

        /// <summary>
        /// Deserializes the contract from bytes
        /// </summary>
        /// <typeparam name="T">Contract type</typeparam>
        /// <param name="serializedContract">Contract bytes</param>
        /// <returns>Deserialized contract</returns>
        T Deserialize<T>(byte[] serializedContract);
    }
}
