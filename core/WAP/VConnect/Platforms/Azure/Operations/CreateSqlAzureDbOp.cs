/*
 * Creates or updates a SQL database through the Arm helper. When that returns a result, it builds
 * a SQL connection string from the server name, admin user and password that
 * CreateSqlAzureServerOp stored under server-prefixed keys. The string is returned as the output
 * parameter "{DatabaseName}-ConnectionString", which CreateAzureWebsiteOp reads when no connection
 * string is given. So this step must run after the server step and before the site step.
 */
using System.Data.SqlClient;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Platforms.Azure.Operations;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.Platforms.Azure.Operations
{
    public class CreateSqlAzureDbOp : AzureOperationBase
    {
        public string ResourceGroupName { get; set; }
        public string ServerName { get; set; }
        public string DatabaseName { get; set; }
        public string Location { get; set; }
        public string PoolName { get; set; }
        public string Edition { get; set; }

        public CreateSqlAzureDbOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
        {
        }

        public CreateSqlAzureDbOp(string scriptFileName, DataContracts.IRepository.IVConnectRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
        {
        }

        public override OperationResult Execute()
        {
            var result = Arm.CreateOrUpdateDatabase(ResourceGroupName, Location, ServerName, DatabaseName, PoolName, Edition).Result;

            if (result != null)
            {
                string fullyQualifiedServerName;
                // The TryGetValue results are not checked. Each key is ServerName plus a suffix,
                // e.g. server "sql1" gives "sql1-FullyQualifiedDomainName".
                InputParameters.TryGetValue($"{ServerName}-FullyQualifiedDomainName", out fullyQualifiedServerName);

                string serverAdminUserId;
                InputParameters.TryGetValue($"{ServerName}-SqlServerAdmin", out serverAdminUserId);

                string serverAdminPassword;
                InputParameters.TryGetValue($"{ServerName}-SqlServerAdminPassword", out serverAdminPassword);

                var connectionStringBuilder = new SqlConnectionStringBuilder();
                connectionStringBuilder.DataSource = fullyQualifiedServerName;
                connectionStringBuilder.InitialCatalog = DatabaseName;
                connectionStringBuilder.UserID = serverAdminUserId;
                connectionStringBuilder.Password = serverAdminPassword;

                var dictionary = new JsonParameters();
                // The key uses the same DatabaseName-prefixed form that CreateAzureWebsiteOp looks
                // up, and the value carries the admin password inside the connection string.
                dictionary.Add($"{DatabaseName}-ConnectionString", connectionStringBuilder.ToString());

                return OperationResult.GetSuccessWithResult($"Created Sql Database '{result.Name}' Successfully", dictionary);
            }

            return OperationResult.GetCompletedWithError($"Sql Database Creation result returned nothing.");
        }
    }
}
