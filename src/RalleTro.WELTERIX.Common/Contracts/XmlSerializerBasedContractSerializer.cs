namespace Jalmevo.Shared.Contracts
{
    using System;
    using System.IO;
    using System.Xml.Serialization;

    using Jalmevo.Shared.AsyncTasks;

    /// <summary>
    /// Same contract as DataContractBasedContractSerializer, but T must be usable by XmlSerializer,
    /// including having a public parameterless constructor.
    /// </summary>
    public class XmlSerializerBasedContractSerializer : IContractSerializer
    {
        /// <summary>
        /// Сериализует контракт.
        /// </summary>
        /// <param name="contract">Сериализуемый контракт.</param>
        /// <typeparam name="T">Тип контракта.</typeparam>
        /// <returns>Сериализованный контракт.</returns>
        public byte[] Serialize<T>(T contract)
        {
            // Failures here are not wrapped.
            var serializer = new XmlSerializer(typeof(T));

            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, contract);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Десериализует контракт.
        /// </summary>
        /// <param name="serializedContract">Сериализованный контракт.</param>
        /// <typeparam name="T">Тип десериализуемого контракта.</typeparam>
        /// <returns>Десериализованный контракт.</returns>
        /// <exception cref="ContractViolationException"><c>null</c> не может быть возвращен в качестве результата у этого метода.
        /// Выбрасывает этот тип исключений для любых других исключений, которые можно получить при попытке десериализации.</exception>
        public T Deserialize<T>(byte[] serializedContract)
        {
            try
            {
                // XmlSerializer construction errors for unsupported types also land in this catch
                // and become ContractViolationException.
                var serializer = new XmlSerializer(typeof(T));

                // A null array throws here and is wrapped as well, with a null contract name.
                using (var stream = new MemoryStream(serializedContract))
                {
                    return (T)serializer.Deserialize(stream);
                }
            }
            catch (Exception ex)
            {
                throw new ContractViolationException(null, typeof(T), "Ошибка при десериализации контракта", ex);
            }
        }
    }
}
