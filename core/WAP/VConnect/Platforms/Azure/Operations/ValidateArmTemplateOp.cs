/*
 * Asks Azure to validate an ARM template deployment for a VM configuration record without
 * deploying it. It loads the record, subscription, connection and template definition, then
 * resolves the template file. It makes sure a network security group exists for the subscription
 * and uses that group's name in the parameters from GetParametersJson. A missing file returns a
 * completed-with-error result. Failed validation and any exception go through
 * FinishCreateArmVmOp.OnError with the record.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Platforms.Azure.Operations;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Microsoft.Azure.Management.Resources.Models;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Threading.Tasks;

namespace SelbeLix.WAP.VConnect.Platforms.Azure.Operations
{
    public class ValidateArmTemplateOp : ArmTemplateDeploymentBase
    {
        public override string OpDescription { get { return "ValidateArmTemplateOp"; } }

        public ValidateArmTemplateOp(IVConnectOpsProviderRepositoryFactory repository,
                                    JsonParameters inputParameters)
        : base(repository, inputParameters)
        {

        }

        public override OperationResult Execute()
        {
            return this.ValidateOnly();
        }

        public OperationResult ValidateOnly()
        {
            using (var context = this.RepositoryFactory.Create())
            {
                // Fetched before the try so the catch can pass the same record to OnError.
                IVMConfigData v = context.GetVMConfig(this.SubscriptionId, this.VMConfigDataId);

                try
                {
                    ISubscriptionData subscription = context.GetSubscriptionData(this.SubscriptionId);

                    ISubscriptionConnectionsData subConn = context.GetSubscriptionConnectionData(this.SubscriptionId
                                                                    , this.Connection.ConnectionId, this.Connection.ConnectionType);

                    // The record must carry a template id, since Value is read directly.
                    IVMTemplateDefData templateDef = context.GetVMTemplateDef(v.VMTemplateId.Value);

                    string fullPath = GetTemplatePath(templateDef.Name);
                    if (fullPath == null)
                    {
                        // GetTemplatePath has already filled in ArmTemplateFileName, so the
                        // message names the file that was searched for.
                        return OperationResult.GetCompletedWithError("Arm Template file not found: " + this.ArmTemplateFileName);
                    }

                    string templeJson = File.ReadAllText(fullPath);

                    // The async lookup runs on a thread-pool task and is blocked on here.
                    SecurityGroupDetails securityGroupDetails = Task.Run(() =>
                    {
                        return GetOrCreateSecurityGroup(context, subscription, subConn);
                    }).Result;
                    
                    
                    string parametersJson = GetParametersJson(templeJson, v, securityGroupDetails.SecurityGroupName);

                    var validationResult = Arm.ValidateTemplateDeploymentJson(templeJson, parametersJson, this.ResourceGroupName, this.DeploymentName).Result;

                    if (!validationResult.IsValid)
                    {
                        // Null-conditional access leaves empty fields when no error object is
                        // returned. Any detail entries are appended with no separator.
                        string errorDetails = $" Target:'{validationResult.Error?.Target}'. Code: '{validationResult.Error?.Code}'.  Message: '{validationResult.Error?.Message}'. ";
                        if (validationResult.Error?.Details != null)
                        {
                            foreach (var c in validationResult.Error.Details)
                            {
                                errorDetails += c;
                            }
                        }

                        string msg = String.Format("Validation Failed. Status: '{0}'. ERROR: {1}. RequestID: '{2}'.", 
                                        validationResult.StatusCode, errorDetails, validationResult.RequestId);

                        EventLogLogger.LogWarning(msg);
                        return FinishCreateArmVmOp.OnError(OpDescription, context, v, msg, errorDetails, false);

                    }

                    // Placeholder {2} is the status and {1} the request id, giving "Validation
                    // Successful. Status: 'S'. RequestID: 'R'." for status S and request id R.
                    string success = string.Format("{0} Status: '{2}'. RequestID: '{1}'.", "Validation Successful.", validationResult.RequestId, validationResult.StatusCode);

                    EventLogLogger.LogInfo(success);
                    return OperationResult.GetSuccess(success);
                }
                catch (Exception ex)
                {
                    string desc = "Exception: " + ex.Message;
                    return FinishCreateArmVmOp.OnError(OpDescription, context, v, desc, ex.ToString(), false);
                }
            }
        }

        /// <summary>
        /// A connection custom property "AzureSecurityGroup" caches the group. If it is present and
        /// deserialises to a non-null object, it is returned without any Azure call. Otherwise the
        /// group is created or updated, read back for its id, name and GUID, stored on the
        /// connection as indented JSON, and saved.
        /// </summary>
        private async Task<SecurityGroupDetails> GetOrCreateSecurityGroup(IVConnectOpsProviderRepository context, ISubscriptionData subscription, ISubscriptionConnectionsData subConn)
        {
            SecurityGroupDetails securityGroupDetails = null;
            string customData = subConn.GetCustomProperty("AzureSecurityGroup");
            if (customData != null)
            {
                securityGroupDetails = JsonConvert.DeserializeObject<SecurityGroupDetails>(customData);
                if (securityGroupDetails != null)
                    return securityGroupDetails; //Exists, so return
            }

            var azureClient = Task.Run(() =>
            {
                return Arm.GetNetworkManagementClient();
            }).Result;

            var securityGroupInput = Task.Run(() =>
            {
                return GetSecurityGroupInput();
            }).Result;

            // Built the same way as the resource group in CreateNetwork, so the group lands beside
            // a network created there.
            var resourceGroup = (this.SubscriptionId + "-" + this.Connection.DefaultLocation).Replace(" ", "");

            try
            {
                var operationStatus = Task.Run(() =>
                {
                    return azureClient.NetworkSecurityGroups.CreateOrUpdateAsync(resourceGroup,
                securityGroupInput.Name, securityGroupInput);
                }).Result;

                // Only the exact, case-sensitive status "Succeeded" counts. Anything else throws,
                // which the catch below rethrows.
                if (operationStatus.Status == "Succeeded")
                {
                    var nsg = Task.Run(() =>
                    {
                        return azureClient.NetworkSecurityGroups.GetAsync(resourceGroup, securityGroupInput.Name);
                    }).Result.NetworkSecurityGroup;

                    securityGroupDetails = new SecurityGroupDetails()
                    {
                        SecurityGroupId = nsg.Id,
                        SecurityGroupName = nsg.Name,
                        ResourceGuid = nsg.ResourceGuid
                    };
                }
                else
                {
                    SelbeLixOpError.Throw("Security group creation returned status: " + operationStatus.Status);
                }
            }
            catch (Exception ex)
            {
                // Creation failures are rethrown as SelbeLixOpError, and nothing is stored.
                SelbeLixOpError.Throw(ex.ToString());
            }

            string data = JsonConvert.SerializeObject(securityGroupDetails, Formatting.Indented);
            subConn.SetCustomProperty("AzureSecurityGroup", data, false, default(string));
            context.SaveChanges();
            return securityGroupDetails;
        }

        /// <summary>
        /// One group per subscription, named "VConnect-NSG-" plus the subscription id, in the
        /// connection's default location. It has two inbound TCP allow rules: RDP on 3389 at
        /// priority 101 and SSH on 22 at priority 102.
        /// </summary>
        private Microsoft.Azure.Management.Network.Models.NetworkSecurityGroup GetSecurityGroupInput()
        {
            var securityGroup = new Microsoft.Azure.Management.Network.Models.NetworkSecurityGroup();
            securityGroup.Name = "VConnect-NSG-" + this.SubscriptionId;
            securityGroup.Location = this.Connection.DefaultLocation;
            securityGroup.SecurityRules.Add(GetSecurityRule("RDP", "1111", "RDP-Connect", "3389", 101));
            securityGroup.SecurityRules.Add(GetSecurityRule("SSH", "1112", "SSH-Connect", "22", 102));

            return securityGroup;
        }

        /// <summary>
        /// Every rule allows inbound TCP from any source address and port to any destination
        /// address. Only name, id, description, destination port and priority vary.
        /// </summary>
        private Microsoft.Azure.Management.Network.Models.SecurityRule GetSecurityRule(string name, string id, string description, string destPortRange, int priority)
        {
            var securityRule = new Microsoft.Azure.Management.Network.Models.SecurityRule();
            securityRule.Name = name;
            securityRule.Id = id;
            securityRule.Access = "Allow";
            securityRule.Direction = "Inbound";
            securityRule.Protocol = "Tcp";
            securityRule.Description = description;
            securityRule.SourcePortRange = "*";
            securityRule.DestinationPortRange = destPortRange;
            securityRule.DestinationAddressPrefix = "*";
            securityRule.SourceAddressPrefix = "*";
            securityRule.Priority = priority;
            return securityRule;
        }
    }
}
