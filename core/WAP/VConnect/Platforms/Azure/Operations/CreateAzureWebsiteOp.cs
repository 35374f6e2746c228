/*
 * Creates a web site in an existing server farm through the Arm helper, first filling in a missing
 * connection string from values that earlier steps placed in the input parameters. The value is
 * looked up under the database name, then under the connection string name, and the site is
 * created even if both lookups fail. Each lookup step is logged in a message buffer that is
 * appended to the final result text. On success, selected site properties are returned as output
 * parameters for later steps.
 */
using System.Text;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Platforms.Azure.Operations;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Extensions;
using Microsoft.Azure.Management.WebSites.Models;

namespace SelbeLix.WAP.VConnect.Platforms.Azure.Operations
{
    public class CreateAzureWebsiteOp : AzureOperationBase
    {
        public string ResourceGroupName { get; set; }
        public string ServerFarmName { get; set; }
        public string Location { get; set; }
        public string SiteName { get; set; }
        public string HostName { get; set; }
        public string ConnectionStringName { get; set; }
        public string ConnectionStringValue { get; set; }
        public string DatabaseName { get; set; }
        public CreateAzureWebsiteOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
        {
        }

        public CreateAzureWebsiteOp(string scriptFileName, DataContracts.IRepository.IVConnectRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
        {
        }

        public override OperationResult Execute()
        {
            // Collects the lookup trail so the success or error message shows which keys were
            // tried.
            var operationStatusMessages = new StringBuilder();
            if(string.IsNullOrEmpty(ConnectionStringValue))
            {
                operationStatusMessages.AppendLine($"Input Param ConnectionStringValue is empty, finding value of Param '{DatabaseName}-ConnectionString'.");

                // last operation (create sql DB) outputs new parameter in above named value.
                string connectionStringValue;
                // Matches the key CreateSqlAzureDbOp outputs: with DatabaseName "shopdb" the
                // lookup key is "shopdb-ConnectionString". An explicit input value always wins,
                // since this runs only when ConnectionStringValue is empty.
                if (InputParameters.TryGetValue($"{DatabaseName}-ConnectionString", out connectionStringValue))
                {
                    ConnectionStringValue = connectionStringValue;
                }
            }

            // Second lookup, used only when the database-name lookup left the value empty and a
            // connection string name is set; ConnectionStringName "MainDb" gives the key
            // "MainDb-ConnectionString".
            if(string.IsNullOrEmpty(ConnectionStringValue) && !string.IsNullOrEmpty(ConnectionStringName))
            {
                operationStatusMessages.AppendLine($"ConnectionStringValue is empty, finding value of Param '{ConnectionStringName}-ConnectionString'.");

                // last operation (create sql DB) outputs new parameter in above named value.
                string connectionStringValue;
                if (InputParameters.TryGetValue($"{ConnectionStringName}-ConnectionString", out connectionStringValue))
                {
                    ConnectionStringValue = connectionStringValue;
                }
            }

            // An empty value does not stop the operation; it is only noted, and CreateWebSite is
            // still called with it.
            if (string.IsNullOrEmpty(ConnectionStringValue))
            {
                operationStatusMessages.AppendLine("ConnectionStringValue is empty.");
            }

            var result = Arm.CreateWebSite(ResourceGroupName, ServerFarmName, Location, SiteName, HostName, ConnectionStringName, ConnectionStringValue,
                DatabaseServerType.Custom, null).Result;

            if (result != null)
            {
                // The host name list and the site config are stored as JSON strings so they fit in
                // the flat parameter set alongside the scalar properties.
                JsonParameters dictionary = new JsonParameters
                {
                    { "DefaultHostName", result.DefaultHostName },
                    { "ClientAffinityEnabled", result.ClientAffinityEnabled },
                    { "ClientCertEnabled", result.ClientCertEnabled },
                    { "ContainerSize", result.ContainerSize },
                    { "EnabledHostNames", result.EnabledHostNames.JsonSerialize()},
                    { "SiteLocation", result.Location },
                    { "OutboundIpAddresses", result.OutboundIpAddresses },
                    { "RepositorySiteName", result.RepositorySiteName },
                    { "ResourceGroup", result.ResourceGroup },
                    { "SiteConfig", result.SiteConfig.JsonSerialize()},
                };

                return OperationResult.GetSuccessWithResult($"Created Website '{result.SiteName}' Successfully. Messages: '{operationStatusMessages}'", dictionary);
            }
            return OperationResult.GetCompletedWithError($"Website creation result returned nothing. Messages: '{operationStatusMessages}'");
        }
    }
}
