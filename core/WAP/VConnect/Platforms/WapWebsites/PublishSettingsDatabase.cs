/*
 * A plain data holder for one database entry of a publish settings profile: its name, connection
 * string, provider, type, target database and server version.
 */
using System;

namespace SelbeLix.WAP.VConnect.Platforms.WapWebsites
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
