/*
 * Ensures a SQL server exists by looking it up first and creating it through the Arm helper only
 * when the lookup returns null. Both success paths return the server's admin name, password and
 * fully qualified domain name as output parameters keyed by the server name. CreateSqlAzureDbOp
 * later reads these to build its connection string.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Platforms.Azure.Operations;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.Platforms.Azure.Operations
{
    public class CreateSqlAzureServerOp : AzureOperationBase
    {
        public string ResourceGroupName { get; set; }
        public string ServerName { get; set; }
        public string Location { get; set; }
        public string SqlServerAdmin { get; set; }
        public string SqlServerAdminPassword { get; set; }

        public CreateSqlAzureServerOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
        {
        }

        public CreateSqlAzureServerOp(string scriptFileName, DataContracts.IRepository.IVConnectRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
        {
        }

        public override OperationResult Execute()
        {
            // Seeded before the lookup so both branches return the admin values; for an existing
            // server these are this op's inputs, not values read back from the server.
            var dictionary = new JsonParameters();
            dictionary.Add($"{ServerName}-SqlServerAdmin", SqlServerAdmin);
            dictionary.Add($"{ServerName}-SqlServerAdminPassword", SqlServerAdminPassword);

            var server = Arm.GetSqlServer(ResourceGroupName, ServerName).Result;
            if (server == null)
            {
                // Create Sql Server.
                var createResult = Arm.CreateOrUpdateDataBaseServer(ResourceGroupName, Location, ServerName, SqlServerAdmin, SqlServerAdminPassword).Result;
                if (createResult != null)
                {
                    dictionary.Add($"{ServerName}-FullyQualifiedDomainName",
                        createResult.FullyQualifiedDomainName);

                    return OperationResult.GetSuccessWithResult($"Created Sql Server '{createResult.Name}' Successfully", dictionary);
                }
            }
            else
            {
                dictionary.Add($"{ServerName}-FullyQualifiedDomainName",
                    server.FullyQualifiedDomainName);

                return OperationResult.GetSuccessWithResult($"Success. Sql Server '{ServerName}' already exists.", dictionary);
            }

            // Reached only when the server did not exist and the create call returned null; the
            // seeded dictionary is dropped.
            return OperationResult.GetCompletedWithError($"Sql Server Creation result returned nothing.");
        }
    }
}
