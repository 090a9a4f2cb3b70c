/*
 * Runs the same round-trip and failure checks against both contract serializers through
 * MemberData, and checks that NullContractSerializer writes no bytes and still returns an
 * instance. A failed read must surface as ContractViolationException, which is a WelterixException
 * carrying the requested type and the underlying error.
 */
using System.Runtime.Serialization;
using System.Text;
using Jalmevo.Shared.AsyncTasks;
using Jalmevo.Shared.Contracts;
using Jalmevo.Shared.Exceptions;
using Xunit;

namespace Jalmevo.Shared.Tests
{
    /// <summary>Сериализаторы контрактов</summary>
    public class ContractSerializerTests
    {
        [DataContract]
        public class SampleContract
        {
            [DataMember]
            public string Name { get; set; }

            [DataMember]
            public int Number { get; set; }
        }

        /// <summary>
        /// Each access builds a new TheoryData, so each theory gets its own serializer instances.
        /// </summary>
        public static TheoryData<IContractSerializer> Serializers => new TheoryData<IContractSerializer>
        {
            new DataContractBasedContractSerializer(),
            new XmlSerializerBasedContractSerializer()
        };

        [Theory]
        [MemberData(nameof(Serializers))]
        public void ContractRoundTrips(IContractSerializer serializer)
        {
            // Cyrillic text checks that non-ASCII characters survive the round trip.
            var bytes = serializer.Serialize(new SampleContract { Name = "Отчёт", Number = 42 });
            var contract = serializer.Deserialize<SampleContract>(bytes);

            Assert.Equal("Отчёт", contract.Name);
            Assert.Equal(42, contract.Number);
        }

        [Theory]
        [MemberData(nameof(Serializers))]
        public void BrokenBytesThrowContractViolationNamingTheType(IContractSerializer serializer)
        {
            // Cut-off markup that neither serializer can parse.
            var ex = Assert.Throws<ContractViolationException>(() => serializer.Deserialize<SampleContract>(Encoding.UTF8.GetBytes("<broken")));

            Assert.IsAssignableFrom<WelterixException>(ex);
            Assert.Equal(typeof(SampleContract), ex.ContractType);
            Assert.NotNull(ex.InnerException);
        }

        [Fact]
        public void NullSerializerGivesNullBytesAndNewInstance()
        {
            var serializer = new NullContractSerializer();

            Assert.Null(serializer.Serialize(new NullContract()));
            // Even with null bytes, the null serializer returns a new NullContract.
            Assert.IsType<NullContract>(serializer.Deserialize<NullContract>(null));
        }
    }
}
