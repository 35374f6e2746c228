/*
 * A discovery operation that lists a SQL Server connection's user databases and stores one
 * discovered resource per database under the discovery job. It opens a SQL-login connection with
 * the connection's credentials. It reads the database names and then builds each database's own
 * connection string by setting the initial catalog. The resource record's identifiers and configs
 * are derived from that connection string.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using CompatCheckAndMigrate.DataContracts;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Api.Data.Discovery;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Discovery;
using SelbeLix.WAP.VConnect.Public.Contracts.Extensions;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Platforms.SqlServer
{
    /// <summary>
    /// Lists the user databases of a SQL Server connection's server and records each one as a
    /// discovered resource of the discovery job.
    /// </summary>
    public class DiscoverSqlServerDatabasesOp : DiscoveryOperationBase
    {
        public DiscoverSqlServerDatabasesOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
        }

        /// <summary>
        /// Must be set before Run; it selects the platform connection to discover.
        /// </summary>
        public int PlatformConnectionId { get; set; }

        public override string OpDescription => $"{nameof(DiscoverSqlServerDatabasesOp)}.{DiscoveryJobId}";

        public override string Run(long discoveryJobId, IVConnectOpsProviderRepository context)
        {
            var platformConnection = context.GetPlatformConnection(PlatformConnectionId);
            // Any other connection type is rejected before a SQL connection is attempted.
            if (platformConnection.ConnectionType != ConnectionTypeEnum.SqlServer)
            {
                throw new Exception($"Incompatible ConnectionType: {platformConnection.ConnectionType} for {nameof(DiscoverSqlServerDatabasesOp)}. Connection: '{platformConnection.ConnectionName}' ({platformConnection.ConnectionId})");
            }
            var connection = new SqlServerConnection(platformConnection);
            // Uses SQL authentication with the connection's user and password, and no initial
            // catalog, so the query runs in the login's default database.
            var builder = new SqlConnectionStringBuilder { DataSource = connection.SqlServerName, UserID = connection.UserName, Password = connection.Password };

            // The names are collected first, so the reader and SQL connection are closed before
            // any resource is written to the context.
            var names = new List<string>();
            using (var sqlConnection = new SqlConnection(builder.ConnectionString))
            using (var command = new SqlCommand("SELECT name FROM sys.databases WHERE name NOT IN ('master', 'tempdb', 'model', 'msdb') ORDER BY name", sqlConnection))
            {
                sqlConnection.Open();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        names.Add(reader.GetString(0));
                    }
                }
            }

            foreach (var name in names)
            {
                // The one builder is reused, and only InitialCatalog changes. Each database's
                // connection string carries the same server, user and password.
                builder.InitialCatalog = name;
                context.AddDiscoveredResource(ToDiscoveredResource(new Database { Name = name, ConnectionString = builder.ConnectionString },
                    platformConnection, discoveryJobId));
            }
            // The count covers every name found. If there are no user databases, the result
            // reports 0 and nothing is added.
            return $"Discovered {names.Count} databases on SQL Server {connection.SqlServerName}.";
        }

        /// <summary>
        /// A database as a discovered resource: server, database and login as its configs, the
        /// database (with its connection string) as its data.
        /// </summary>
        public static DiscoveredResourceData ToDiscoveredResource(Database database, IConnectionData platformConnection, long discoveryJobId)
        {
            // The connection string is parsed again, so the server, database and user come from it
            // rather than from separate fields.
            var builder = new SqlConnectionStringBuilder(database.ConnectionString);
            return new DiscoveredResourceData
            {
                DiscoveryJobId = discoveryJobId,
                ConfigState = ResourceConfigState.DiscoveryFound,
                DiscoveredDate = DateTime.UtcNow,
                PlatformConnectionId = platformConnection.ConnectionId,
                PlatformConnectionType = platformConnection.ConnectionType,
                ResourceName = builder.InitialCatalog,
                RuntimeState = ResourceRuntimeState.Running,
                ResourceType = ResourceConfigType.SqlDatabase,
                SourceUniqueId = $"{builder.DataSource?.ToLower()}/{builder.InitialCatalog?.ToLower()}",
                SourceContainer = builder.DataSource,
                SourcePath = $"{builder.DataSource}/{builder.InitialCatalog}/{builder.UserID}",
                Config1Name = DiscoveryConstants.SqlDatabase.ServerName,
                Config2Name = DiscoveryConstants.SqlDatabase.DatabaseName,
                Config3Name = DiscoveryConstants.SqlDatabase.UserId,
                Config1 = builder.DataSource,
                Config2 = builder.InitialCatalog,
                Config3 = builder.UserID,
                ResourceData = database.JsonSerializeAndCompress()
            };
        }
    }
}
