/*
 * IContractSerializer built on DataContractSerializer, creating a new serializer for T on each
 * call.
 */
namespace Jalmevo.Shared.Contracts
{
    using System;
    using System.IO;
    using System.Runtime.Serialization;

    using Jalmevo.Shared.AsyncTasks;

    public class DataContractBasedContractSerializer : IContractSerializer
    {
        #region IContractSerializer Members

        public byte[] Serialize<T>(T contract)
        {
            var dataContractSerializer = new DataContractSerializer(typeof(T));

            using (var stream = new MemoryStream())
            {
                dataContractSerializer.WriteObject(stream, contract);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Any failure, including malformed XML, a type mismatch or a null array rejected by
        /// MemoryStream, is rethrown as ContractViolationException with T and a null contract name.
        /// Serialize has no such wrapping, so its errors surface unchanged.
        /// </summary>
        public T Deserialize<T>(byte[] serializedContract)
        {
            try
            {
                var dataContractSerializer = new DataContractSerializer(typeof(T));

                using (var stream = new MemoryStream(serializedContract))
                {
                    return (T)dataContractSerializer.ReadObject(stream);
                }
            }
            catch (Exception ex)
            {
                throw new ContractViolationException(null, typeof(T), "Ошибка при десериализации контракта", ex);
            }
        }

        #endregion
    }
}
