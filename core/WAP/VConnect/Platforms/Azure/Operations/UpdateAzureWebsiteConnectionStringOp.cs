/*
 * Builds a connection-string dictionary with at most one entry, keyed by ConnectionStringName, and
 * sends it through Arm.UpdateWebsiteConnectionStrings, blocking on the result. When no value can
 * be found, the op returns an error before making any remote call. A null update result is
 * reported as completed-with-error rather than success.
 */
using System;
using System.Collections.Concurrent;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Platforms.Azure.Operations;
using SelbeLix.WAP.VConnect.Public.Contracts;
using Microsoft.Azure.Management.WebSites.Models;

namespace SelbeLix.WAP.VConnect.Platforms.Azure.Operations
{
    /// <summary>
    /// Sets one connection string on a site, typed SQLAzure, from either an explicit value or an
    /// earlier step's output.
    /// </summary>
    public class UpdateAzureWebsiteConnectionStringOp : AzureOperationBase
    {
        public string ResourceGroupName { get; set; }
        public string SiteName { get; set; }
        public string ConnectionStringName { get; set; }
        public string ConnectionString { get; set; }
        /// <summary>
        /// Read only when ConnectionString is empty; it names the database whose connection-string
        /// parameter is looked up.
        /// </summary>
        public string TargetDatabaseName { get; set; }
        
        public UpdateAzureWebsiteConnectionStringOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
        {
        }

        public UpdateAzureWebsiteConnectionStringOp(string scriptFileName, DataContracts.IRepository.IVConnectRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
        {
        }

        public override OperationResult Execute()
        {
            // Properties needs a fresh ConcurrentDictionary so the Add calls below have a target;
            // ConcurrentDictionary rejects null keys, so a null ConnectionStringName throws
            // instead of adding an entry.
            ConnectionStringDictionary connStringDictionary = new ConnectionStringDictionary()
            {
                Properties = new ConcurrentDictionary<string, ConnStringValueTypePair>()
            };

            // An explicit ConnectionString takes precedence. Otherwise TargetDatabaseName selects
            // the "{TargetDatabaseName}-ConnectionString" key written by CreateSqlAzureDbOp.
            if (!string.IsNullOrEmpty(ConnectionString))
            {
                // create connection string
                connStringDictionary.Properties.Add(ConnectionStringName, new ConnStringValueTypePair(DatabaseServerType.SQLAzure, ConnectionString));
            }
            else if (!string.IsNullOrEmpty(TargetDatabaseName))
            {
                string connectionString;
                // For TargetDatabaseName "db1" the lookup key is "db1-ConnectionString"; the key
                // must already be among this op's InputParameters.
                if (InputParameters.TryGetValue($"{TargetDatabaseName}-ConnectionString", out connectionString))
                {
                    connStringDictionary.Properties.Add(ConnectionStringName, new ConnStringValueTypePair(DatabaseServerType.SQLAzure, connectionString));
                }
                else
                {
                    // Returning here skips the Arm call, so the site's connection strings are left
                    // unchanged.
                    return OperationResult.GetCompletedWithError($"ConnectionString Value is empty and Param '{TargetDatabaseName}-ConnectionString' is not found.");
                }
            }
            else
            {
                // Reached only when both ConnectionString and TargetDatabaseName are empty.
                return OperationResult.GetCompletedWithError($"ConnectionString Value is empty and Param '{TargetDatabaseName}-ConnectionString' is not found."); ;
            }

            // Blocking on .Result means a failure in the update call surfaces as an exception, not
            // as an error result.
            var result = Arm.UpdateWebsiteConnectionStrings(ResourceGroupName, SiteName, connStringDictionary).Result;

            if (result != null)
            {
                return OperationResult.GetSuccess($"Updated Website Connection Strings for '{SiteName}' Successfully");
            }

            // Reached only when the update call returned null.
            return OperationResult.GetCompletedWithError($"Website Connection String Update result returned nothing.");
        }
    }
}
