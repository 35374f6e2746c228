// Stands in for CompatCheckAndMigrate.DataContracts: the discovered IIS website and database records that the vConnect API's
// DiscoveredResourcesController reads back from stored discovery data and returns with their passwords removed, as
// IISWebsiteHelper.GetWebsites reads them from a server's IIS configuration.
using System.Collections.Generic;
using System.Data.Common;

namespace CompatCheckAndMigrate.DataContracts
{
    public class IISWebsite
    {
        public string Name { get; set; }
        public long SiteId { get; set; }
        public string PhysicalPath { get; set; }
        public string AppPoolName { get; set; }
        public string ManagedRuntimeVersion { get; set; }
        /// <summary>protocol/bindingInformation, e.g. http/*:80:www.example.com</summary>
        public List<string> Bindings { get; set; } = new List<string>();
        public List<Database> Databases { get; set; } = new List<Database>();
    }

    public class Database
    {
        public string Name { get; set; }
        public string ConnectionString { get; set; }

        public string GetSanatizedConnString()
        {
            if (string.IsNullOrEmpty(ConnectionString))
                return ConnectionString;
            var builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            foreach (var key in new[] { "Password", "Pwd" })
                builder.Remove(key);
            return builder.ConnectionString;
        }
    }
}
