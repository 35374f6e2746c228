/*
 * Makes sure an Azure resource group exists: it returns success if the named group is already
 * there, otherwise it creates the group in the resolved location. The location comes from the
 * Location property, then the "DefaultLocation" input, then the connection's default, in that
 * order of precedence.
 */
using Microsoft.Azure.Management.Resources.Models;

using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.Platforms.Azure.Operations
{
    public class BasicCreateAzureResourceGroupOp : AzureOperationBase
    {
        public override string OpDescription
        {
            get
            {
                return "BasicCreateAzureResourceGroupOp";
            }
        }

        public string Location { get; set; }

        public string ResourceGroupName { get; set; }

        public BasicCreateAzureResourceGroupOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
        : base(repository, inputParameters)
        {
            // This runs after the base constructor, so only a Location still empty at this point
            // is filled, first from the inputs and then from the connection.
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
            using (var repo = RepositoryFactory.Create())
            {
                // Blocks on the task through Result; a null group means it does not exist yet.
                var rg = Arm.GetResourceGroup(ResourceGroupName).Result;

                if (rg != null)
                {
                    return OperationResult.GetSuccess(GetSuccessMsg(rg, "Success. ResourceGroup already exists. "), null);
                }
                else
                {
                    ResourceGroupExtended n = null;

                    // All three sources may have been empty, so creation is refused with an error
                    // rather than sent without a location.
                    if (string.IsNullOrEmpty(Location))
                    {
                        return OperationResult.GetCompletedWithError(
                            "Location or DefaultLocation value not present. Can not create Resource Group: '" + ResourceGroupName + "'",
                            null,
                            null);
                    }

                    try
                    {
                        n = Arm.CreateResourceGroup(ResourceGroupName, new Dictionary<string, string>(), Location).Result;
                    }
                    catch (AggregateException ae)
                    {
                        // Blocking on Result wraps failures in AggregateException. Flattening
                        // collects nested inner exceptions so each message is concatenated,
                        // followed by the outer message.
                        var err = string.Empty;
                        var ex = ae.Flatten();

                        foreach (var e in ex.InnerExceptions)
                        {
                            err = err + e.Message;
                        }

                        err = err + ae.Message;

                        return OperationResult.GetCompletedWithError(
                            string.Format(@"Error creating ResourceGroup: '{0}'. Error: {1}", ResourceGroupName, err), null, null);
                    }

                    rg = n;

                    // A null from the create call is reported as an error instead of success.
                    if (rg == null)
                    {
                        return OperationResult.GetCompletedWithError("Not able to create ResourceGroup: '" + ResourceGroupName + "'", null, null);
                    }
                    else
                    {
                        return OperationResult.GetSuccess(GetSuccessMsg(rg, "Successfully created ResourceGroup. "), null);
                    }
                }
            }
        }

        /// <summary>
        /// The msg prefix is concatenated into the format string itself, so it must not contain
        /// brace characters.
        /// </summary>
        private static string GetSuccessMsg(ResourceGroupExtended rg, string msg)
        {
            return string.Format(msg + "Name: {0}, Id: {1}, State: {2}, Location: {3}, Properties: {4}", rg.Name, rg.Id, rg.ProvisioningState, rg.Location, rg.Properties);
        }
    }
}
