/*
 * Launches an EC2 instance for a VM configuration record from an AMI, using the instance type
 * named by its compute instance and a key pair and security group shared per subscription
 * connection. Execute resolves the type, loads subscription and connection data, and reuses or
 * creates the key pair and security group stored as JSON custom properties. It then submits the
 * launch, checks the new instance once, and records the result. Later checks go through
 * GetAsyncResult, and any exception ends in FinishCreateAwsEc2VmOp.OnError.
 */
using Amazon.EC2;
using Amazon.EC2.Model;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.WAP.VConnect.Platforms.Aws.Operations
{
    public class DeployAwsEc2VmOp : AwsEc2VmOperationBase
    {
        /// <summary>
        /// ConstructNetworkDetails reads either one parameter with exactly this name or numbered
        /// ones such as NetworkName1 and NetworkName2.
        /// </summary>
        private const string NetworkNameParam = "NetworkName";
        public string VmName { get; set; }
        public string ComputerName { get; set; }
        public string AmiId { get; set; }
        public string SubnetId { get; set; }
        public string InstanceType { get; set; }
        public string KeyPairName { get; set; }

        public override string OpDescription
        {
            get
            {
                return "Deploy VM in AWS EC2 Operation";
            }
        }

        public DeployAwsEc2VmOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
        }

        public override OperationResult Execute()
        {
            using (IVConnectOpsProviderRepository context = RepositoryFactory.Create())
            {
                // Kept outside the try so OnError can mark the record. It stays null if the
                // failure happens before it is loaded, and then OnError only logs and returns.
                IVMConfigData v = null;
                try
                {
                    var template = VmTemplateDef;
                    var t = template?.Platform.ToString();

                    // The compute instance's Name is turned into the EC2 type. If no record
                    // matches, FirstOrDefault gives null, the Name access throws, and the catch
                    // below handles the exception.
                    var computeInstance = context.GetComputeInstances(c => c.Id == VmConfig.ComputeInstanceId).FirstOrDefault();
                    var instanceType = GetInstanceType(computeInstance.Name);

                    ISubscriptionData subscription = context.GetSubscriptionData(SubscriptionId);
                    ISubscriptionConnectionsData subConn = context.GetSubscriptionConnectionData(subscription.SubscriptionId, Connection.ConnectionId, Connection.ConnectionType);
                    v = context.GetVMConfig(SubscriptionId, VMConfigDataId);
                    // Credentials must be set here because the key pair and security group helpers
                    // below may call AWS.
                    AwsClient.SetCreds(Connection.AwsAccessKeyId, Connection.AwsSecretAccessKey, Connection.RegionName);

                    #region Subscription level public keys and security groups

                    // Each is created once per subscription connection and then read back from its
                    // stored JSON, so later deploys on the same connection reuse it.
                    var keyPair = GetOrCreateKeyPair(context, subscription, subConn);
                    var securityGroup = GetOrCreateSecurityGroup(context, subscription, subConn);

                    #endregion

                    // An explicit SubnetId wins; when it is null or empty, the connection's subnet
                    // is used.
                    string subnetId = String.IsNullOrEmpty(SubnetId) ? Connection.SubnetId : SubnetId;
                    var input = new AwsEc2CreateVmFromTemplateInput()
                    {
                        VmName = v.VMName,
                        SubscriptionId = SubscriptionId,
                        AmiId = AmiId,
                        VpcId = Connection.VpcId,
                        InstanceType = instanceType,
                        SubnetId = subnetId,
                        KeyPairName = keyPair.KeyName,
                        SecurityGroupId = securityGroup.GroupId,
                    };

                    // Returns the instance right after submission; its current state is only
                    // logged, and completion is tracked through the async result below.
                    var newVm = AwsClient.CreateVmFromTemplate(input);
                    var instanceId = newVm.InstanceId;
                    EventLogLogger.LogInfo(
                        $"Successfully submited AWS VM Instance deployment. Instance Id: {instanceId} | Status: {newVm.State.Name.Value} | Status Code: {newVm.State.Code}");

                    // Is async operation
                    AwsEc2VmOperationAsyncResult operationAsyncResult = new AwsEc2VmOperationAsyncResult()
                    {
                        SubscriptionId = input.SubscriptionId,
                        UpdateTime = DateTime.UtcNow,
                        ResourceId = instanceId,
                        ResourceType = "VirtualMachine",
                        JobStatus = "Running"
                    };
                    // The first check runs immediately, and the result is recorded on the VM
                    // config together with the new instance id.
                    var result = GetOpResult(operationAsyncResult, context);
                    UpdateVMConfigStatus(context, result, instanceId);

                    return result;
                }
                catch (Exception ex)
                {
                    string msg = "Exception: " + ex.Message;
                    return FinishCreateAwsEc2VmOp.OnError(OpDescription, context, v, msg, ex.ToString());
                }
            }
        }

        /// <summary>
        /// With an AwsKeyPair property present, it deserializes and returns the stored key pair
        /// without calling AWS. Otherwise it creates one named admin id, subscription id and
        /// connection name joined by colons (a1, s1, c1 gives "a1:s1:c1"), stores it as indented
        /// JSON and saves.
        /// </summary>
        private KeyPair GetOrCreateKeyPair(IVConnectOpsProviderRepository context, ISubscriptionData subscription, ISubscriptionConnectionsData subConn)
        {
            const string subConnPropertyName = "AwsKeyPair";
            var serializedProps = subConn.GetCustomProperty(subConnPropertyName);
            if (serializedProps != null)
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<KeyPair>(serializedProps);
            }

            // Create new key pair and store
            var groupName = $"{subscription.AdminId}:{subscription.SubscriptionId}:{Connection.ConnectionName}";
            var newKeyPair = AwsClient.CreateKeyPair(groupName);
            var serializedKeyPair = Newtonsoft.Json.JsonConvert.SerializeObject(newKeyPair, Newtonsoft.Json.Formatting.Indented);
            subConn.SetCustomProperty(subConnPropertyName, serializedKeyPair);
            context.SaveChanges();
            return newKeyPair;
        }

        /// <summary>
        /// Works like GetOrCreateKeyPair under the AwsSecurityGroups property, which holds one
        /// group. A new group uses the same colon-joined name and is created in the connection's
        /// VPC.
        /// </summary>
        private SecurityGroup GetOrCreateSecurityGroup(IVConnectOpsProviderRepository context, ISubscriptionData subscription, ISubscriptionConnectionsData subConn)
        {
            const string subConnPropertyName = "AwsSecurityGroups";
            var serializedProps = subConn.GetCustomProperty(subConnPropertyName);
            if (serializedProps != null)
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<SecurityGroup>(serializedProps);
            }

            // Create new security group and store
            var groupName = $"{subscription.AdminId}:{subscription.SubscriptionId}:{Connection.ConnectionName}";
            var newSecurityGroup = AwsClient.CreateSecurityGroup(groupName, Connection.VpcId);
            var serializedSecGroup = Newtonsoft.Json.JsonConvert.SerializeObject(newSecurityGroup, Newtonsoft.Json.Formatting.Indented);
            subConn.SetCustomProperty(subConnPropertyName, serializedSecGroup);
            context.SaveChanges();
            return newSecurityGroup;
        }

        /// <summary>
        /// Resolves the name by reflection to a public static field of the SDK's InstanceType, so
        /// it must match a field name exactly, such as T2Micro. Any other name makes GetField
        /// return null, and the call throws.
        /// </summary>
        private InstanceType GetInstanceType(string instanceTypeName)
        {
            return (InstanceType)typeof(InstanceType).GetField(instanceTypeName).GetValue(this);
        }

        #region Async

        /// <summary>
        /// Polling is done by the base class; each result is then written to the VM config, this
        /// time without an instance id.
        /// </summary>
        public override OperationResult GetAsyncResult(string asyncState)
        {
            using (IVConnectOpsProviderRepository context = RepositoryFactory.Create())
            {
                OperationResult result = base.GetAsyncResult(asyncState);
                UpdateVMConfigStatus(context, result);
                return result;
            }
        }

        #endregion

        /// <summary>
        /// For NetworkName1="a" and NetworkName2="b" with no plain NetworkName, the count is 2 and
        /// the loop returns [a, b]. If a plain NetworkName exists, only its value is returned. The
        /// loop runs from 1 to the count, so with NetworkName1 and NetworkName3 only NetworkName1
        /// is found.
        /// </summary>
        public List<string> ConstructNetworkDetails(ParameterValues templateParams)
        {
            var paramValues = templateParams.Values;
            int numNetworks = paramValues.Count(t => t.Name.StartsWith(NetworkNameParam));

            var values = new List<string>();

            if (!paramValues.Exists(t => t.Name == NetworkNameParam))
            {
                for (int i = 1; i <= numNetworks; i++)
                {
                    var param = paramValues.FirstOrDefault(p => p.Name.Equals($"{NetworkNameParam}{i}", StringComparison.OrdinalIgnoreCase));
                    if (param != null)
                        values.Add(param.Value);
                }
            }
            else
            {
                var param = paramValues.FirstOrDefault(p => p.Name.Equals($"{NetworkNameParam}", StringComparison.OrdinalIgnoreCase));
                if (param != null)
                    values.Add(param.Value);
            }

            return values;
        }
    }
}
