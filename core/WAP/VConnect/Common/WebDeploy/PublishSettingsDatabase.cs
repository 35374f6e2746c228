/*
 * Property bag describing one database: name, connection string, provider name, type, target
 * database and target server version.
 */
namespace SelbeLix.WAP.VConnect.Common.WebDeploy
{
    public class PublishSettingsDatabase
    {
        public string Name { get; set; }

        public string ConnectionString { get; set; }

        public string ProviderName { get; set; }

        public string Type { get; set; }

        public string TargetDatabase { get; set; }

        public string TargetServerVersion { get; set; }
    }
}
