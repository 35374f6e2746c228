/*
 * Ensures the target Azure resource group exists before later steps deploy into it. The step
 * treats an existing group as success when its location matches, and it creates a missing group
 * tagged with the subscription, the user, the creator and the tenant resource group id. The
 * constructor settles the location, taking the value already set, then the "DefaultLocation"
 * input, then the connection's default location. Execute opens a repository context for the length
 * of the call and delegates to CreateResourceGroupIfNotExists. Creation failures are reported
 * through FinishCreateArmVmOp.OnError, and other problems return a completed-with-error result.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Platforms.Azure.CodedOperationTemplates;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Microsoft.Azure.Management.Network;
using Microsoft.Azure.Management.Network.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Azure.Management.Resources.Models;
using System.Net.Http;

namespace SelbeLix.WAP.VConnect.Platforms.Azure.Operations
{
    public class CreateAzureResourceGroupOp : ArmTemplateDeploymentBase
    {
        public override string OpDescription
        {
            get
            {
                return nameof(CreateAzureResourceGroupOp);
            }
        }
        public string Location { get; set; }
        public long TenantResourceGroupId { get; set; }

        /// <summary>
        /// The base constructor runs first, so Location may already hold a value before these
        /// fallbacks are checked.
        /// </summary>
        public CreateAzureResourceGroupOp(SelbeLix.WAP.VConnect.Public.Contracts.IVConnectOpsProviderRepositoryFactory repository, SelbeLix.Operations.Common.JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
            // For example, with no Location set and "DefaultLocation" = "westeurope" in the
            // inputs, the location is "westeurope" and the connection's default is never read.
            if (string.IsNullOrEmpty(Location) && inputParameters.ContainsKey("DefaultLocation"))
            {
                Location = inputParameters["DefaultLocation"];
            }

            // This is the last fallback; if the connection's default is also empty, Location stays
            // empty and creation of a missing group fails later with an error result.
            if (string.IsNullOrEmpty(Location))
                Location = this.Connection.DefaultLocation;

        }
        public override OperationResult Execute()
        {

            // The context is disposed when CreateResourceGroupIfNotExists returns, including when
            // it returns early with an error result.
            using (var context = RepositoryFactory.Create())
            {
                return CreateResourceGroupIfNotExists(
                          SubscriptionId,
                          UserEmailId,
                          Location,
                          VMConfigDataId,
                          ResourceGroupName,
                          OpDescription,
                          context,
                          this.Arm);
            }



        }

        /// <summary>
        /// Returns success when the group exists with a compatible location or is created. A
        /// missing location returns a completed-with-error result. An AggregateException thrown
        /// while creating the group is passed to FinishCreateArmVmOp.OnError.
        /// </summary>
        public OperationResult CreateResourceGroupIfNotExists(string subscriptionId, string userEmailId, string location, int vmConfigDataId, string resourceGroupName, string opDescription, IVConnectOpsProviderRepository context, ArmHelper arm)
        {
            // The VM config is loaded up front because the error path for a failed creation passes
            // it to FinishCreateArmVmOp.OnError.
            var vmConfigData = context.GetVMConfig(subscriptionId, vmConfigDataId);

            // .Result blocks until the lookup finishes; a null result is treated as the group not
            // existing.
            var resourceGroup = arm.GetResourceGroup(resourceGroupName).Result;
            if (resourceGroup == null)
            {
                Microsoft.Azure.Management.Resources.Models.ResourceGroupExtended newResourceGroup = null;
                // An empty location is checked only when the group is missing, because only
                // creation needs it.
                if (string.IsNullOrEmpty(location))
                {
                    return OperationResult.GetCompletedWithError($"Location or DefaultLocation value not present. Can not create Resource Group: '{resourceGroupName}'");
                }
                else
                {
                    try
                    {
                        // The tags use this instance's TenantResourceGroupId property rather than
                        // a method parameter.
                        var tags = CreateAzureResourceGroupTags(subscriptionId, userEmailId, TenantResourceGroupId);
                        newResourceGroup = arm.CreateResourceGroup(resourceGroupName,tags, location).Result;
                    }
                    catch (System.AggregateException aex)
                    {
                        // Joins every flattened inner message with no separator and then appends
                        // the outer message; for example, inner messages "A" and "B" give "AB"
                        // followed by the aggregate's own message.
                        var exMsg = aex.Flatten().InnerExceptions.Aggregate("", (current, innerException) => current + innerException.Message) + aex.Message;
                        var msg = $"Error\u00A0creating\u00A0ResourceGroup:\u00A0'{resourceGroupName}'. Error: {exMsg}";

                        // This catch handles only AggregateException, which is the type .Result
                        // throws when the creation task faults.
                        return FinishCreateArmVmOp.OnError(opDescription, context, vmConfigData, msg, aex.ToString(), false);
                    }
                    
                }

                // When creation returns null without throwing, the generic error below is
                // returned.
                resourceGroup = newResourceGroup;

                if (resourceGroup != null)
                {
                    return OperationResult.GetSuccess(GetSuccessMsg(resourceGroup, "Successfully created ResourceGroup. "));
                }
                else
                {

                    return OperationResult.GetCompletedWithError($"Not able to create ResourceGroup: '{resourceGroupName}'");
                }
            }
            else
            {
                // Spaces are removed and case is ignored before comparing, so "West US" matches
                // "westus" while "East US" against "westus" returns an error. An empty location
                // skips the check.
                if (!string.IsNullOrEmpty(location)
                    && !location.Replace(" ", "")
                            .Equals(resourceGroup.Location.Replace(" ", ""), StringComparison.OrdinalIgnoreCase))
                {
                    return OperationResult.GetCompletedWithError(
                        $"Location provided '{location}' does not match existing Resource Group Location '{resourceGroup.Location}' for Resource Group '{resourceGroupName}'.");
                }

              
                // An existing group with a matching location is reported as success and is not
                // modified.
                return OperationResult.GetSuccess(GetSuccessMsg(resourceGroup, "Success. ResourceGroup already exists. "));
            }
        }

        /// <summary>
        /// Produces four tags; the tenant resource group id is stored as text, so 7 becomes "7".
        /// </summary>
        public static  Dictionary<string,string> CreateAzureResourceGroupTags(string subscriptionId, string userEmailId, long tenantResourceGroupId)
        {
            return new Dictionary<string, string>()
            {
                { "WAPSubscriptionId",subscriptionId},
                { "WAPUserId",userEmailId},
                { "CreatedBy", "VConnect"},
           {"WAPResourceGroupId",tenantResourceGroupId.ToString() }
            };
        }
        

        /// <summary>
        /// The caller's prefix is joined with the group's name, id, provisioning state, location
        /// and properties, in that order.
        /// </summary>
        private static string GetSuccessMsg(Microsoft.Azure.Management.Resources.Models.ResourceGroupExtended rg, string msg)
        {
            return string.Format(msg + "Name: {0}, Id: {1}, State: {2}, Location: {3}, Properties: {4}", rg.Name, rg.Id, rg.ProvisioningState, rg.Location, rg.Properties);
            
        }

       
    }

    
}
