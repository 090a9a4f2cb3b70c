using System;
using RalleTro.WELTERIX.Common.DALC;
using Xunit;

namespace Jalmevo.Shared.Tests
{
    /// <summary>Строки подключения из App.config тестового хоста</summary>
    public class ConfigurationTests
    {
        [Fact]
        public void ReadsConnectionStringsFromApplicationConfig()
        {
            Assert.Equal("shard one", DatabaseConfigurationHelper.GetConnectionString("Shard1"));
            Assert.Equal("shard two", DatabaseConfigurationHelper.GetConnectionStringWithCache("Shard2"));
        }

        [Fact]
        public void EmptyNameMeansDefaultConnectionString()
        {
            var expected = DatabaseConfigurationHelper.GetConnectionString("CS");
            Assert.Contains("127.0.0.1", expected);
            // No name, an empty name and null (through the caching variant) all resolve to the CS
            // string.
            Assert.Equal(expected, DatabaseConfigurationHelper.GetConnectionString());
            Assert.Equal(expected, DatabaseConfigurationHelper.GetConnectionString(string.Empty));
            Assert.Equal(expected, DatabaseConfigurationHelper.GetConnectionStringWithCache(null));
        }

        [Fact]
        public void ListHoldsPrefixedValuesOrderedByName()
        {
            // The list holds the values of the names that start with the prefix, ordered by name,
            // so Shard1 comes before Shard2.
            Assert.Equal(new[] { "shard one", "shard two" }, DatabaseConfigurationHelper.GetConnectionStringList("Shard"));
        }

        [Fact]
        public void MissingNameOrPrefixThrowsAndEmptyPrefixIsRefused()
        {
            Assert.Throws<ConnectionStringNotFoundException>(() => DatabaseConfigurationHelper.GetConnectionString("Missing"));
            Assert.Throws<ConnectionStringNotFoundException>(() => DatabaseConfigurationHelper.GetConnectionStringWithCache("Missing"));
            Assert.Throws<ConnectionStringNotFoundException>(() => DatabaseConfigurationHelper.GetConnectionStringList("Missing"));
            // An empty prefix is an argument error, not a request for every string.
            Assert.Throws<ArgumentException>(() => DatabaseConfigurationHelper.GetConnectionStringList(string.Empty));
        }
    }
}
