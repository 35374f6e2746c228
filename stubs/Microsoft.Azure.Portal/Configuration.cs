// Stand-in for the Windows Azure Pack portal configuration (Microsoft.Azure.Portal.Configuration): the endpoints the portal
// gives its extensions, read from the hosting application's appSettings ("<ClassName>.<Property>", e.g.
// "OnPremPortalConfiguration.RdfeAdminUri"), which point at 127.0.0.1.
using System.Configuration;

namespace Microsoft.Azure.Portal.Configuration
{
    public abstract class ConfigurationBase<T> where T : ConfigurationBase<T>, new()
    {
        static readonly T instance = new T();

        public static T Instance { get { return instance; } }

        protected string Setting(string property)
        {
            var key = typeof(T).Name + "." + property;
            var value = ConfigurationManager.AppSettings[key];
            if (string.IsNullOrEmpty(value)) throw new ConfigurationErrorsException("Portal setting '" + key + "' is not configured.");
            return value;
        }
    }

    /// <summary>Admin portal settings.</summary>
    public class OnPremPortalConfiguration : ConfigurationBase<OnPremPortalConfiguration>
    {
        public string RdfeAdminUri { get { return Setting("RdfeAdminUri"); } }
    }

    /// <summary>Tenant portal settings.</summary>
    public class AppManagementConfiguration : ConfigurationBase<AppManagementConfiguration>
    {
        public string RdfeUnifiedManagementServiceUri { get { return Setting("RdfeUnifiedManagementServiceUri"); } }
    }
}
