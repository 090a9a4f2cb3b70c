/*
 * Stores nothing: Serialize returns null, and Deserialize ignores its input and returns a new T,
 * which requires a public parameterless constructor.
 */
namespace Jalmevo.Shared.Contracts
{
    public class NullContractSerializer : IContractSerializer
    {
        #region IContractSerializer Members

        public byte[] Serialize<T>(T contract)
        {
            return null;
        }

        public T Deserialize<T>(byte[] serializedContract)
        {
            return System.Activator.CreateInstance<T>();
        }

        #endregion
    }
}
