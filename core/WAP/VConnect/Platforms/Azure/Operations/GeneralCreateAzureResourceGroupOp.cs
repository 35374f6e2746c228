/*
 * Makes sure an Azure resource group exists through the ARM helper and reports the outcome as an
 * OperationResult. If the group is missing, it creates it in the resolved location with tags built
 * from the subscription, the user and TenantResourceGroupId. If the group exists, it checks that
 * its location matches the requested one. The constructor resolves Location before Execute runs.
 * Execute opens a repository for the call and delegates to CreateResourceGroupIfNotExists.
 */
namespace SelbeLix.WAP.VConnect.Platforms.Azure.Operations
{
    using System;
    using System.Linq;

    using Microsoft.Azure.Management.Resources.Models;

    using SelbeLix.Operations.Common;

    using Public.Contracts;

    public class GeneralCreateAzureResourceGroupOp : GeneralArmTemplateDeploymentOp
    {
        public override string OpDescription { get { return "GeneralCreateAzureResourceGroupOp"; } }

        public long TenantResourceGroupId { get; set; }

        public string Location { get; set; }

        /// <summary>
        /// Location falls back in order: any value already set, then the input's "DefaultLocation",
        /// then the connection's DefaultLocation. It can still end up empty, and that case is
        /// rejected only on the creation path.
        /// </summary>
        public GeneralCreateAzureResourceGroupOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
        {
            if (string.IsNullOrEmpty(Location)
                && inputParameters.ContainsKey("DefaultLocation"))
            {
                Location = inputParameters["DefaultLocation"];
            }

            if (string.IsNullOrEmpty(Location))
            {
                Location = Connection.DefaultLocation;
            }
        }

        public override OperationResult Execute()
        {
            // The repository is disposed as soon as the result is returned.
            using (var vConnectRepository = RepositoryFactory.Create())
            {
                return CreateResourceGroupIfNotExists(
                    SubscriptionId,
                    UserEmailId,
                    Location,
                    ResourceGroupName,
                    OpDescription,
                    vConnectRepository,
                    Arm);
            }
        }

        /// <summary>
        /// Looks the group up first. A null lookup leads to creation, and a found group goes to the
        /// location check. Every outcome is returned as a result, and only AggregateException from
        /// creation is caught.
        /// </summary>
        public OperationResult CreateResourceGroupIfNotExists(
            string subscriptionId,
            string userEmailId,
            string location,
            string resourceGroupName,
            string opDescription,
            IVConnectOpsProviderRepository context,
            ArmHelper arm)
        {
            // Blocks on the async lookup, and null is treated as "group does not exist".
            var resourceGroupExtended = arm.GetResourceGroup(resourceGroupName).Result;

            if (resourceGroupExtended == null)
            {
                ResourceGroupExtended resourceGroup = null;
                // A location is required only when creating. An existing group is accepted with an
                // empty location.
                if (string.IsNullOrEmpty(location))
                {
                    return OperationResult.GetCompletedWithError(
                        "Location or DefaultLocation value not present. Can not create Resource Group: '" + resourceGroupName + "'");
                }

                try
                {
                    var tags = CreateAzureResourceGroupOp.CreateAzureResourceGroupTags(
                        subscriptionId,
                        userEmailId,
                        TenantResourceGroupId);

                    resourceGroup = arm.CreateResourceGroup(resourceGroupName, tags, location).Result;
                }
                catch (AggregateException arggException)
                {
                    // Joins every flattened inner message and then the outer message with no
                    // separator. For example, inner "A", "B" and outer "C" give "ABC".
                    var message = arggException.Flatten().InnerExceptions.Aggregate("", (current, innerException) => current + innerException.Message) + arggException.Message;
                    return OperationResult.GetCompletedWithError(
                        $"Error\u00A0creating\u00A0ResourceGroup:\u00A0'{resourceGroupName}'. Error: {message}",
                        arggException.ToString());
                }

                // A creation call that returns null without throwing is reported as an error, not
                // a success.
                resourceGroupExtended = resourceGroup;
                if (resourceGroupExtended != null)
                {
                    return OperationResult.GetSuccess(
                        GetSuccessMsg(
                            resourceGroupExtended,
                            "Successfully created ResourceGroup. "));
                }
                return OperationResult.GetCompletedWithError(
                    "Not able to create ResourceGroup: '" + resourceGroupName + "'");

            }


            // Names are compared with spaces removed and case ignored, so "West US" matches
            // "westus". An empty location skips this check.
            if (
                !string.IsNullOrEmpty(location)
                && !location.Replace(" ", "").Equals(resourceGroupExtended.Location.Replace(" ", ""),
                    StringComparison.OrdinalIgnoreCase))
            {
                return OperationResult.GetCompletedWithError(
                    $"Location provided '{location}' does not match existing Resource Group Location '{resourceGroupExtended.Location}' for Resource Group '{resourceGroupName}'.");
            }

            return OperationResult.GetSuccess(GetSuccessMsg(resourceGroupExtended, "Success. ResourceGroup already exists. "));
        }

        /// <summary>
        /// Appends the group's name, id, provisioning state, location and properties to the given
        /// prefix.
        /// </summary>
        private static string GetSuccessMsg(ResourceGroupExtended rg, string msg)
        {
            return string.Format(msg + "Name: {0}, Id: {1}, State: {2}, Location: {3}, Properties: {4}",
                rg.Name, rg.Id, rg.ProvisioningState, rg.Location, rg.Properties);
        }
    }
}
