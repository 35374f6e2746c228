/*
 * Builds a DatabaseSetting either from a named entry in the application's connection-string
 * configuration or straight from a raw connection string. The string is parsed with
 * SqlConnectionStringBuilder, and the server, catalog, user, password and integrated-security flag
 * are copied out.
 */
using System.Configuration;
using System.Data.SqlClient;

using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    public class PersistenceFactoryForBillingAgent
    {
        public static DatabaseSetting GetDatabaseSettingFromWebConfig(string connectionStringName = "DefaultConnection")
        {
            // Get our connection string from config file
            var conn = ConfigurationManager.ConnectionStrings[connectionStringName];
            // An unknown connection-string name returns null rather than throwing, so callers must
            // check the result before use.
            if (conn == null)
            {
                return null;
            }

            return GetDatabaseSettingFromConnectionString(conn.ConnectionString);
        }

        public static DatabaseSetting GetDatabaseSettingFromConnectionString(string connectionString)
        {
            var builder = new SqlConnectionStringBuilder(connectionString);

            var dbSetting = new DatabaseSetting(builder.DataSource, builder.InitialCatalog, builder.UserID, builder.Password, builder.IntegratedSecurity);
            return dbSetting;
        }
    }
}
