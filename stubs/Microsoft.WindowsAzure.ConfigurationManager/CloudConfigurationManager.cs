// Stands in for Microsoft.WindowsAzure.ConfigurationManager's CloudConfigurationManager. Outside an Azure
// cloud service the real class reads the application's appSettings; there is no cloud service here, so
// that is all this one does.
using System.Configuration;

namespace Microsoft.WindowsAzure
{
    public static class CloudConfigurationManager
    {
        /// <summary>The appSettings value of that name, or null when there is none.</summary>
        public static string GetSetting(string name) => ConfigurationManager.AppSettings[name];

        public static string GetSetting(string name, bool outputResultsToTrace) => GetSetting(name);
    }
}
