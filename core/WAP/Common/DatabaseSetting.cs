/*
 * Holds SQL Server connection settings as a data contract and converts between them and connection
 * strings with SqlConnectionStringBuilder. They can be built from a connection string or from
 * separate values. Equality ignores case for server, database and user name, but not for the
 * password.
 */
using System.Data.SqlClient;
using System.Runtime.Serialization;

namespace SelbeLix.WAP.Common
{
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/SelbeLix.WAP.VConnect.ApiClient.DataContracts")]
    public class DatabaseSetting
    {
        public DatabaseSetting()
        {
        }
        public DatabaseSetting(string connectionString)
        {
            // Parses the string with SqlConnectionStringBuilder and copies only these five values
            // out of it; any other keywords in the string are dropped.
            SqlConnectionStringBuilder connStringBuilder = new SqlConnectionStringBuilder(connectionString);
            this.ServerName = connStringBuilder.DataSource;
            this.DatabaseName = connStringBuilder.InitialCatalog;
            this.UserName = connStringBuilder.UserID;
            this.Password = connStringBuilder.Password;
            this.UseIntegratedSecurity = connStringBuilder.IntegratedSecurity;
        }
        public DatabaseSetting(string serverName, string databaseName, string userName, string password, bool useIntegratedSecurity = false)
        {
            this.ServerName = serverName;
            this.DatabaseName = databaseName;
            this.UserName = userName;
            this.Password = password;
            this.UseIntegratedSecurity = useIntegratedSecurity;
        }
        [DataMember]
        public string ServerName { get; set; }
        [DataMember]
        public string DatabaseName { get; set; }
        [DataMember]
        public string UserName { get; set; }
        [DataMember]
        public string Password { get; set; }
        [DataMember]
        public bool UseIntegratedSecurity { get; set; }

        public override bool Equals(object obj)
        {
            DatabaseSetting other = obj as DatabaseSetting;
            if (other == null)
                return false;
            // Server, database and user name match ignoring case, so "SQL01" equals "sql01". The
            // password check at the next steps is case-sensitive.
            if (!string.Equals(other.ServerName, this.ServerName, System.StringComparison.OrdinalIgnoreCase))
                return false;
            if (!string.Equals(other.DatabaseName, this.DatabaseName, System.StringComparison.OrdinalIgnoreCase))
                return false;
            if (!string.Equals(other.UserName, this.UserName, System.StringComparison.OrdinalIgnoreCase))
                return false;
            if (!string.Equals(other.Password, this.Password))
                return false;
            if (other.UseIntegratedSecurity != this.UseIntegratedSecurity)
                return false;
            return true;
        }
        public override int GetHashCode()
        {
            // Hashes the concatenation of server, database and user without regard to case, which
            // matches Equals: "SQL01"+"Db" and "sql01"+"db" hash the same. The password and flag
            // string are added with the default, case-sensitive hash.
            return System.StringComparer.OrdinalIgnoreCase.GetHashCode(this.ServerName + this.DatabaseName + this.UserName) * 31 + (this.Password + this.UseIntegratedSecurity.ToString()).GetHashCode();
        }
        public string CreateConnectionString()
        {
            return CreateConnectionString(this);
        }

        public static string CreateConnectionString(string serverName, string databaseName, string userName, string password, bool useIntegratedSecurity = false)
        {
            return new DatabaseSetting(serverName, databaseName, userName, password, useIntegratedSecurity).CreateConnectionString();
        }

        

        public static string CreateConnectionString(DatabaseSetting dbSetting)
        {
            if (dbSetting == null) return null;

            SqlConnectionStringBuilder connectionBuilder = new SqlConnectionStringBuilder();
            // ConnectTimeout is in seconds.
            connectionBuilder.ConnectTimeout = 30;

            connectionBuilder.DataSource = dbSetting.ServerName;
            connectionBuilder.InitialCatalog = dbSetting.DatabaseName;
            connectionBuilder.IntegratedSecurity = dbSetting.UseIntegratedSecurity;
            // With integrated security, user name and password are left out of the generated
            // string even if they are set.
            if (!dbSetting.UseIntegratedSecurity)
            {
                connectionBuilder.UserID = dbSetting.UserName;
                connectionBuilder.Password = dbSetting.Password;
            }
            // MARS is turned on in every connection string built here.
            connectionBuilder.MultipleActiveResultSets = true;

            return connectionBuilder.ConnectionString;
        }
    }
}
