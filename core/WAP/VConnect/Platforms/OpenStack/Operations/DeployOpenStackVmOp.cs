/*
 * Starts the creation of an OpenStack server for a stored VM configuration and returns an
 * asynchronous result that is polled until the server is ready. Execute loads the subscription,
 * its connection data and the VM config, then makes sure a key pair and a security group exist.
 * Each of the two is cached as JSON in a custom property on the subscription connection, so later
 * deployments reuse it. Flavor, image and network IDs are then looked up by name in OpenStack, and
 * the create request is built from them. Any exception in Execute goes to
 * FinishCreateOpenStackVmOp.OnError, which marks the VM config as errored.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.OpenStack;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SelbeLix.WAP.VConnect.Platforms.OpenStack.Operations
{
    /// <summary>
    /// Execute submits the deployment; GetAsyncResult is then called repeatedly to follow its
    /// progress.
    /// </summary>
    public class DeployOpenStackVmOp : OpenStackVmOperationBase
    {
        public string VmName { get; set; }
        /// <summary>
        /// Execute overwrites ImageRef, FlavorRef and NetworkRef with OpenStack IDs found by name,
        /// so any values set beforehand are not used in the request.
        /// </summary>
        public string ImageRef { get; set; }
        public string FlavorRef { get; set; }
        public string NetworkRef { get; set; }

        public DeployOpenStackVmOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
        }

        public override OperationResult Execute()
        {
            // Both the success path and the error path in the catch use this one context, and it
            // is disposed only after either has returned.
            using (var context = RepositoryFactory.Create())
            {
                // This is declared outside the try so the catch can hand it to OnError; it stays
                // null if anything before GetVMConfig throws, and OnError then skips the state
                // update.
                IVMConfigData vmConfigData = null;
                try
                {
                    var vmTemplateDef = this.VmTemplateDef;
                    if (vmTemplateDef != null)
                    {
                        var catName = vmTemplateDef.Platform.ToString();
                    }

                    var subData = context.GetSubscriptionData(SubscriptionId);
                    // The connection data is where the key pair and security group are cached
                    // between deployments.
                    var subConnData = context.GetSubscriptionConnectionData(subData.SubscriptionId, Connection.ConnectionId, Connection.ConnectionType);

                    vmConfigData = context.GetVMConfig(SubscriptionId, VMConfigDataId);

                    // Both calls may create OpenStack resources and call SaveChanges before the
                    // server itself is requested, so a later failure leaves them created and
                    // cached.
                    var keyPair = GetOrCreateKeyPair(context, subData, subConnData);
                    var group = GetOrCreateSecurityGroup(context, subData, subConnData);

                    // The flavor is matched by the name of the compute instance referenced by the
                    // VM config.
                    FlavorRef = GetSelectedComputeInstance(context, context.GetComputeInstance(vmConfigData.ComputeInstanceId));
                    ImageRef = GetSelectedImage(context, vmTemplateDef.Name);
                    // The network name comes from the template parameter values stored on the VM
                    // config.
                    NetworkRef = GetSelectedNetwork(context, vmConfigData.TemplateDefParamValuesString);

                    var createInstance = new CreateInstance
                    {
                        InstanceName = vmConfigData.VMName,
                        ImageRef = ImageRef,
                        FlavorRef = FlavorRef,
                        Network = new List<NetworkItem> { new NetworkItem(NetworkRef) },
                        AvailabilityZone = Connection.AvailabilityZone,
                        KeyPairName = keyPair.KeyPairName,
                        SecurityGroups = new List<SecurityGroup> { new SecurityGroup(group.SecurityGroupName) }
                    };

                    var createInstanceInput = new CreateInstanceRequest(createInstance);

                    // The server is created in the project stored on the VM config, not in
                    // Connection.ProjectId, which the lookups use; a missing or empty value aborts
                    // before CreateServer.
                    string projectId = vmConfigData.GetCustomProperty("ProjectId");
                    if (string.IsNullOrEmpty(projectId))
                    {
                        throw new SelbeLixOpError(string.Format("Deploy OpenStack VM failed. \n Error Message: Error occured while fetching project details associated for VM - '{0}'.", vmConfigData.VMName));
                    }
                    var openStackClient = new VConnectOpenStackClient(Connection, projectId);

                    // Task.Run(...).Result blocks until CreateServer returns the new instance ID,
                    // and a failure surfaces as an AggregateException, whose Message is what the
                    // catch records.
                    string openStackInstanceId = Task.Run(() => openStackClient.CreateServer(createInstanceInput)).Result;
                    EventLogLogger.LogInfo($"Successfully submited OpenStack VM Instance deployment.");

                    // The instance ID becomes ResourceId with JobStatus "Running"; GetOpResult
                    // turns this into the OperationResult that later polling works from.
                    var asyncResultInfo = new OpenStackVmOperationasyncResult
                    {
                        SubscriptionId = vmConfigData.SubscriptionId,
                        UpdateTime = DateTime.UtcNow,
                        ResourceId = openStackInstanceId,
                        ResourceType = "VirtualMachine",
                        JobStatus = "Running"
                    };

                    OperationResult opres = GetOpResult(asyncResultInfo, context);
                    // Here the new instance ID is passed in; GetAsyncResult passes null on each
                    // later poll.
                    UpdateVMConfigStatus(context, opres, openStackInstanceId);

                    return opres;
                }
                catch (Exception exp)
                {
                    // Only the exception message goes into the user-facing text, while the full
                    // exception string is passed as the stack trace for logging.
                    string opMessage = "Exception: " + exp.Message;
                    return FinishCreateOpenStackVmOp.OnError(OpDescription, context, vmConfigData, opMessage, exp.ToString());
                }
            }
        }

        /// <summary>
        /// A cached pair is deserialized and returned without contacting OpenStack. Otherwise a
        /// pair named "&lt;subscriptionId&gt;-&lt;connectionName&gt;" is created (subscription "s1"
        /// and connection "c1" give "s1-c1"), then stored as indented JSON and saved.
        /// </summary>
        private OpenStackKeyPair GetOrCreateKeyPair(IVConnectOpsProviderRepository context, ISubscriptionData subscription, ISubscriptionConnectionsData subConn)
        {
            var keyPairSerialized = subConn.GetCustomProperty("OpenStackKeyPair");
            if (keyPairSerialized != null)
            {
                return JsonConvert.DeserializeObject<OpenStackKeyPair>(keyPairSerialized);
            }

            var openStackClient = GetOpenStackClient(context, Connection.ProjectId);
            var keyPairName = $"{subscription.SubscriptionId}-{Connection.ConnectionName}";
            var createKeyPairInput = new CreateKeyPair
            {
                KeyPairName = keyPairName
            };

            var keyPair = Task.Run(() => openStackClient.CreateKeyPair(createKeyPairInput)).Result;
            var jsonVal = JsonConvert.SerializeObject(keyPair, Formatting.Indented);
            subConn.SetCustomProperty("OpenStackKeyPair", jsonVal, false, null);
            context.SaveChanges();
            return keyPair;
        }

        /// <summary>
        /// A cached group only has its SSH and RDP rules re-checked. Otherwise the group named
        /// "&lt;adminId&gt;:&lt;subscriptionId&gt;:&lt;connectionName&gt;" is searched for in the
        /// project resolved from OpenStackProjectName, and created with both rules if absent. The
        /// result is then cached and saved.
        /// </summary>
        private OpenStackSecurityGroupInfo GetOrCreateSecurityGroup(IVConnectOpsProviderRepository context, ISubscriptionData subscription, ISubscriptionConnectionsData subConn)
        {
            OpenStackSecurityGroupInfo group = null;
            var groupOpenStackClient = GetOpenStackClient(context, Connection.ProjectId);
            var groupDetails = subConn.GetCustomProperty("OpenStackSecurityGroup");
            if (groupDetails != null)
            {
                group = JsonConvert.DeserializeObject<OpenStackSecurityGroupInfo>(groupDetails);
                CheckAndAddSecurityGroupRules(group.SecurityGroupId, groupOpenStackClient);
                return group;
            }

            var groupName = $"{subscription.AdminId}:{subscription.SubscriptionId}:{Connection.ConnectionName}";

            // The project ID is resolved by name and used both to find an existing group and as
            // the owner of a new one.
            string projectId = Task.Run(() => groupOpenStackClient.GetProject(OpenStackProjectName)).Result;

            group = Task.Run(() => groupOpenStackClient.GetSecurityGroup(groupName, projectId)).Result;
            if (group == null)
            {
                CreateSecurityGroup createSecurityGroup = new CreateSecurityGroup()
                {
                    SecurityGroupName = groupName,
                    ProjectId = projectId
                };
                var createSecurityGroupInput = new CreateSecurityGroupRequest(createSecurityGroup);
                group = Task.Run(() => groupOpenStackClient.CreateSecurityGroup(createSecurityGroupInput)).Result;

                // A freshly created group has no rules yet, so both rules are added without
                // checking first.
                AddSecurityGroupRule(group.SecurityGroupId, 22, "0.0.0.0/0", groupOpenStackClient);
                AddSecurityGroupRule(group.SecurityGroupId, 3389, "0.0.0.0/0", groupOpenStackClient);
            }
            else
            {
                CheckAndAddSecurityGroupRules(group.SecurityGroupId, groupOpenStackClient);
            }

            var jsonVal = JsonConvert.SerializeObject(group, Formatting.Indented);
            subConn.SetCustomProperty("OpenStackSecurityGroup", jsonVal, false, null);
            context.SaveChanges();
            return group;
        }

        private void AddSecurityGroupRule(string securityGroupId, int portRange, string ipRange, VConnectOpenStackClient openStackClient)
        {
            var securityRule = new AddSecurityGroupRule
            {
                SecurityGroupId = securityGroupId,
                Direction = "ingress",
                EtherType = "IPV4",
                Protocol = "tcp",
                MinPortRange = portRange,
                MaxPortRange = portRange,
                IpRange = ipRange
            };

            var securityRuleInput = new AddSecurityGroupRuleRequest(securityRule);
            Task.Run(() => openStackClient.AddSecurityGroupRule(securityRuleInput)).Wait();
        }

        /// <summary>
        /// Rules are identified only by MinPortRange, and only missing ones are added; for example,
        /// a group holding just a port-22 rule gets only the 3389 rule.
        /// </summary>
        private void CheckAndAddSecurityGroupRules(string securityGroupId, VConnectOpenStackClient openStackClient)
        {
            var securityRules = Task.Run(() => openStackClient.GetSecurityGroupRules(securityGroupId)).Result;
            string sshRule = securityRules.SecurityRules.FirstOrDefault(rule => rule.MinPortRange == 22)?.RuleId;
            string rdpRule = securityRules.SecurityRules.FirstOrDefault(rule => rule.MinPortRange == 3389)?.RuleId;
            if (string.IsNullOrEmpty(sshRule))
            {
                AddSecurityGroupRule(securityGroupId, 22, "0.0.0.0/0", openStackClient);
            }
            if (string.IsNullOrEmpty(rdpRule))
            {
                AddSecurityGroupRule(securityGroupId, 3389, "0.0.0.0/0", openStackClient);
            }
        }

        private string GetSelectedNetwork(IVConnectOpsProviderRepository context, string paramValuesString)
        {
            // If no parameter is named NetworkName, the search below runs with an empty name.
            string networkName = "";
            
            // The first parameter whose name matches "NetworkName", ignoring case, wins.
            foreach (var pair in ParamDefHelper.GetParamValues(paramValuesString).Values)
            {
                if (pair.Name.Equals("NetworkName", StringComparison.OrdinalIgnoreCase))
                {
                    networkName = pair.Value;
                    break;
                }
            }

            var openStackClient = GetOpenStackClient(context, Connection.ProjectId);
            // Names are compared exactly and case-sensitively, and the first network with that
            // name supplies the ID.
            var networkRef = Task.Run(() => openStackClient.GetNetworks(Connection.ProjectId)).Result.Networks.Where(x => x.NetworkName == networkName).Select(x => x.NetworkId).FirstOrDefault();

            // A missing network is logged with guidance for the operator and thrown as an
            // operation error, which Execute's catch turns into an errored VM config.
            if (string.IsNullOrEmpty(networkRef))
            {
                EventLogLogger.LogError($"Network '{networkName}' is not available in OpenStack platform. Contact support@provider.example for further assistance.");
                throw new SelbeLixOpError($"Selected Network {networkName} is not available, please contact administrator.");
            }

            return networkRef;
        }

        /// <summary>
        /// Resolves the flavor ID by exact name match with the selected compute instance; no match,
        /// or a match with an empty Id, is logged and thrown.
        /// </summary>
        private string GetSelectedComputeInstance(IVConnectOpsProviderRepository context, IComputeInstanceData selectedCI)
        {
            var openStackClient = GetOpenStackClient(context, Connection.ProjectId);
            var flavors = Task.Run(() => openStackClient.GetComputeInstances()).Result;
            var selectedFlavor = flavors.Where(ci => ci.Name == selectedCI.Name).FirstOrDefault();

            if (selectedFlavor == null || string.IsNullOrEmpty(selectedFlavor.Id))
            {
                EventLogLogger.LogError($"Compute Instance '{selectedCI}' is not available in OpenStack platform.\nPlease create equivalent flavor in OpenStack platform. Contact support@provider.example for further assistance.");
                throw new SelbeLixOpError($"Selected size {selectedCI} is not available, please contact administrator.");
            }

            return selectedFlavor.Id;
        }

        /// <summary>
        /// Resolves the image ID by exact name match with the VM template name, failing the same
        /// way as the flavor lookup when nothing matches.
        /// </summary>
        private string GetSelectedImage(IVConnectOpsProviderRepository context, string imageName)
        {
            var openStackClient = GetOpenStackClient(context, Connection.ProjectId);
            var images = Task.Run(() => openStackClient.GetVmTemplates()).Result;
            var selectedImage = images.Images.Where(image => image.Name == imageName).FirstOrDefault();

            if (selectedImage == null || string.IsNullOrEmpty(selectedImage.Id))
            {
                EventLogLogger.LogError($"VM template '{imageName}' is not available in OpenStack platform.\nPlease create equivalent image in OpenStack platform. Contact support@provider.example for further assistance.");
                throw new SelbeLixOpError($"Selected Image {imageName} is not available, please contact administrator.");
            }

            return selectedImage.Id;
        }

        /// <summary>
        /// Each poll opens its own context; the base class computes the result and the VM config
        /// status is updated from it with no instance ID.
        /// </summary>
        public override OperationResult GetAsyncResult(string asyncState)
        {
            using (var context = RepositoryFactory.Create())
            {
                OperationResult opres = base.GetAsyncResult(asyncState);
                UpdateVMConfigStatus(context, opres, null);
                return opres;
            }
        }
    }
}
