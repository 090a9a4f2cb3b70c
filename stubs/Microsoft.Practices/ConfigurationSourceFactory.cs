// Stand-in for Enterprise Library's Microsoft.Practices.EnterpriseLibrary.Common.Configuration
// (not served as a package): the configuration source is the running application's .config file,
// read through System.Configuration.ConfigurationManager.
using System;
using System.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    /// <summary>Источник конфигурации</summary>
    public interface IConfigurationSource : IDisposable
    {
        /// <summary>Получить секцию конфигурации по имени</summary>
        object GetSection(string sectionName);
    }

    /// <summary>Фабрика источников конфигурации</summary>
    public static class ConfigurationSourceFactory
    {
        /// <summary>Создать источник, читающий .config-файл приложения</summary>
        public static IConfigurationSource Create()
        {
            return new SystemConfigurationSource();
        }

        private sealed class SystemConfigurationSource : IConfigurationSource
        {
            public object GetSection(string sectionName)
            {
                return ConfigurationManager.GetSection(sectionName);
            }

            public void Dispose()
            {
            }
        }
    }
}
