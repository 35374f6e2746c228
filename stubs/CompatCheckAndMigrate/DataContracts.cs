// Stands in for CompatCheckAndMigrate.DataContracts: the discovered IIS website and database records that 050's
// DiscoveredResourcesController reads back from stored discovery data and returns with their passwords removed.
using System.Collections.Generic;
using System.Data.Common;

namespace CompatCheckAndMigrate.DataContracts
{
    public class IISWebsite
    {
        public List<Database> Databases { get; set; } = new List<Database>();
    }

    public class Database
    {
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
