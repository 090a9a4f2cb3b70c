using System;
using RalleTro.WELTERIX.Common.DALC;
using Xunit;

namespace Jalmevo.Shared.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void ReadsConnectionStringsFromApplicationConfig()
        {
            Assert.Equal("shard one", DatabaseConfigurationHelper.GetConnectionString("Shard1"));
        }
    }
}
