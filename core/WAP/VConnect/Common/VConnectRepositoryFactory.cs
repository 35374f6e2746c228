/*
 * Creates VConnectDataContext instances for three factory interfaces from one SQL Server
 * connection string. The string is either built from a DatabaseSetting or passed in directly. The
 * factory also derives the context key from that string and applies database upgrades when asked
 * or when AutoDBUpgradeOnStart is true. It tests connectivity by opening a connection and running
 * a trivial query.
 */
using System;
using System.Data.SqlClient;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.Extensions;
using SelbeLix.WAP.VConnect.Api;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.Common
{
    public class VConnectRepositoryFactory : IVConnectRepositoryFactory, IVConnectOpsProviderRepositoryFactory, SelbeLix.Operations.Persistence.Sql.IOperationsDBContextFactory
    {
        readonly DatabaseSetting _dbSetting;
        readonly string _connectionString;

        /// <summary>
        /// Filled on the first read of ContextKey and reused afterwards.
        /// </summary>
        string _contextKey;

        public VConnectRepositoryFactory(DatabaseSetting dbSetting)
        {
            _dbSetting = dbSetting;
            _connectionString = CreateConnectionString(dbSetting);
        }

        public VConnectRepositoryFactory(string connectionString)
        {
            _connectionString = connectionString;
        }

        public string ContextKey
        {
            get
            {
                // An empty result is not kept, so it is computed again on every read until it is
                // non-empty.
                if (string.IsNullOrEmpty(_contextKey))
                    _contextKey = VConnectDataContext.GetContextKeyFromConnectionString(_connectionString);

                return _contextKey;
            }
        }

        /// <summary>
        /// Each call returns a new context on the same connection string.
        /// </summary>
        public DataContracts.IVConnectRepository Create()
        {
            return new VConnectDataContext(_connectionString);
        }

        public string InitializeDatabase(bool isUpdateDb)
        {
            var isAutoUpgradeDb = false;
            // A missing or unparsable setting leaves isAutoUpgradeDb false, because bool.TryParse
            // writes false on failure.
            bool.TryParse(Utils.TryGetAppSetting("AutoDBUpgradeOnStart", "false"), out isAutoUpgradeDb);

            string result;
            // An explicit request forces the upgrade even when the setting is off, and isUpdateDb
            // is also passed on as the last argument.
            if (isUpdateDb || isAutoUpgradeDb)
            {
                try
                {
                    DbConfigurer.UpdateDefaultDB(new DatabaseSetting(_connectionString), null, isUpdateDb);
                    result = $"Initialized Database. IsForceUpdate: '{isUpdateDb}'";
                }
                catch (Exception e)
                {
                    // Logged and then rethrown, so a failed upgrade still reaches the caller.
                    EventLogLogger.LogError("VConnect: Exception in InitializeDatabase while trying to Auto Upgrade VConnect DB.\nException:\n{0}", e);
                    throw;
                }
            }
            else
            {
                return "Skipped Initialize Database because AutoDBUpgradeOnStart is not set.";
            }
            return result;
        }

        public bool ValidateDbSetting()
        {
            string exceptionMessage;
            return IsValidDbSetting(_connectionString, out exceptionMessage);
        }

        public bool ValidateDbSetting(out string exceptionMessage)
        {
            return IsValidDbSetting(_connectionString, out exceptionMessage);
        }

        /// <summary>
        /// Returns true only if the connection opens and the query runs. On failure, the outer
        /// message and the first inner exception's message are joined with a space into
        /// exceptionMessage, which stays null on success.
        /// </summary>
        public static bool IsValidDbSetting(string connectionString, out string exceptionMessage)
        {
            exceptionMessage = null;
            try
            {
                using (var sqlConnection = new SqlConnection(connectionString))
                {
                    sqlConnection.Open();

                    #pragma warning disable IDE0059 // Unnecessary assignment of a value to 'command'
                                    #pragma warning disable IDE0039 // Local function can be converted to a lambda
                    // The scalar result is discarded; the query only proves that the server
                    // answers.
                    var command = new SqlCommand("select GetDate()", sqlConnection).ExecuteScalar();
                    #pragma warning restore IDE0039 // Local function can be converted to a lambda
                    #pragma warning restore IDE0059 // Unnecessary assignment of a value to 'command'

                    return true;
                }
            }
            catch (Exception e)
            {
                var message = e.Message;
                if (e.InnerException != null)
                {
                    message = message + " " + e.InnerException.Message;
                }

                exceptionMessage = message;
            }
            return false;
        }

        public static string CreateConnectionString(DatabaseSetting dbSetting)
        {
            // A null setting gives a null connection string.
            if (dbSetting == null) return null;

            var connectionParams = new SqlConnectionStringBuilder
            {
                ConnectTimeout = 30,
                DataSource = dbSetting.ServerName,
                InitialCatalog = dbSetting.DatabaseName,
                IntegratedSecurity = dbSetting.UseIntegratedSecurity
            };

            // User name and password are added only for SQL authentication; with integrated
            // security the process's Windows identity is used instead.
            if (dbSetting.UseIntegratedSecurity == false)
            {
                connectionParams.UserID = dbSetting.UserName;
                connectionParams.Password = dbSetting.Password;
            }

            // Multiple active result sets allow several readers to stay open on one connection at
            // the same time.
            connectionParams.MultipleActiveResultSets = true;
            return connectionParams.ConnectionString;
        }

        /// <summary>
        /// The explicit interface members here and below return the same kind of context as Create,
        /// under the other factories' return types.
        /// </summary>
        SelbeLix.Operations.Persistence.Sql.IOperationsDBContext SelbeLix.Operations.Persistence.Sql.IOperationsDBContextFactory.Create()
        {
            return new VConnectDataContext(_connectionString);
        }

        IVConnectOpsProviderRepository IVConnectOpsProviderRepositoryFactory.Create()
        {
            return new VConnectDataContext(_connectionString);
        }
    }
}
