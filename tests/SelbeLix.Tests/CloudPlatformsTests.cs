using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Linq;
using OpenStackApi;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.OpenStack;
using SelbeLix.WAP.VConnect.Platforms.Aws;
using SelbeLix.WAP.VConnect.Platforms.Aws.CodedOperationTemplates;
using SelbeLix.WAP.VConnect.Platforms.OpenStack;
using SelbeLix.WAP.VConnect.Platforms.OpenStack.CodedOperationTemplates;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Xunit;

namespace SelbeLix.Tests
{
    // The public-cloud VM platforms (the connection providers under core/WAP/VConnect/Platforms) against their stand-ins, own database
    // selbelix_test_cloud_platforms. The OpenStack stand-in listens on 127.0.0.1 ports 80, 8774 and 9696; the AWS
    // stand-in is in-process (one account per access key, so each AWS test has its own key).
    public class CloudPlatformsTests
    {
        /// <summary>
        /// Every test in this class builds its factory from this one setting, so all of them work
        /// in the same database.
        /// </summary>
        static readonly DatabaseSetting DbSetting = new DatabaseSetting("127.0.0.1", "selbelix_test_cloud_platforms", "selbelix", "selbelix");

        static VConnectRepositoryFactory Factory()
        {
            // Nothing is cached here: each call asks VConnectTestDatabase.Create for a new
            // factory, and each test calls it at most once.
            return VConnectTestDatabase.Create(DbSetting);
        }

        static OpenStackConnection OpenStack(string password) =>
            new OpenStackConnection { Url = "http://127.0.0.1", Domain = "default", UserName = "cloudadmin", Password = password, ProjectId = "proj-1" };

        [Fact]
        public async System.Threading.Tasks.Task OpenStack_WrongPasswordIsRefused()
        {
            using (new OpenStackStandIn("cloudadmin", "s3cret", "proj-1"))
            {
                // Building the client and requesting a token both run inside the lambda, so an
                // exception from either counts, and ThrowsAsync passes only for that exact error
                // type.
                var error = await Assert.ThrowsAsync<SelbeLixOpError>(() => new VConnectOpenStackClient(OpenStack("wrong")).GetToken());
                Assert.StartsWith("Error occurred while creating connection", error.Message);
            }
        }

        /// <summary>
        /// Stores each setting as its own custom property, with the same values OpenStack uses for
        /// the right password, and saves at once because callers read ConnectionId straight after.
        /// </summary>
        static PlatformConnectionData AddOpenStackConnection(VConnectDataContext repo)
        {
            var connection = new PlatformConnectionData { ConnectionName = "os-lab", ConnectionType = ConnectionTypeEnum.OpenStack, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
            foreach (var p in new[] { ("Url", "http://127.0.0.1"), ("Domain", "default"), ("UserName", "cloudadmin"), ("Password", "s3cret"), ("ProjectId", "proj-1") })
                connection.SetCustomProperty(p.Item1, p.Item2);
            repo.PlatformConnections.Add(connection);
            repo.SaveChanges();
            return connection;
        }

        [Fact]
        public void OpenStack_DeployThroughTheCodedTemplateCreatesTheServer()
        {
            var factory = Factory();
            using (var cloud = new OpenStackStandIn("cloudadmin", "s3cret", "proj-1"))
            {
                // These names match the template Name, the compute instance Name and the
                // NetworkName parameter value seeded below.
                cloud.AddImage("ubuntu-22.04");
                cloud.AddFlavor("m1.small");
                cloud.AddNetwork("net-1", "proj-1");
                int vmId;
                long deploymentId;
                using (var repo = (VConnectDataContext)factory.Create())
                {
                    var connection = AddOpenStackConnection(repo);
                    // Saved before the subscription is linked to the connection and before
                    // AddVMConfig refers to it by id.
                    repo.Subscriptions.Add(new SubscriptionData { SubscriptionId = "sub-osd", SubscriptionName = "Os", AdminId = "erin@example.test", CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow, QuotaUpdatedTime = DateTime.UtcNow, DeletedTime = DateTime.UtcNow });
                    repo.SaveChanges();
                    repo.AddSubscriptionConnection("sub-osd", new ConnectionBasicInfo { ConnectionId = connection.ConnectionId, ConnectionName = connection.ConnectionName, ConnectionType = ConnectionTypeEnum.OpenStack });
                    // The schema keys template definitions to the (vCenter) connections table.
                    var template = new VMTemplateDefData { Name = "ubuntu-22.04", DisplayName = "Ubuntu", IsEnabled = true,
                        Connection = new VSphereConnectionData { ConnectionName = "os-lab", CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow } };
                    repo.VMTemplateDefs.Add(template);
                    // The template is saved on its own so its VMTemplateId is available for the VM
                    // config input.
                    repo.SaveChanges();
                    var size = repo.AddComputeInstance(new ComputeInstanceInput { Name = "m1.small", Category = "General", CPUCores = 1, MemoryMB = 2048, IsEnabled = true });
                    var values = new ParameterValues();
                    values.Values.Add(new SelbeLix.WAP.Common.ParamVal { Name = "NetworkName", Value = "net-1" });
                    // The cast gives the stored entity, whose Id and VMName feed the deployment;
                    // the input ties the VM to the template, size, connection and network
                    // parameter.
                    var vm = (VMConfigData)repo.AddVMConfig("sub-osd", new CreateVMConfigInput { VMName = "os-app01", VMTemplateId = template.VMTemplateId, ComputeInstanceId = size.Id, ConnectionId = connection.ConnectionId, ConnectionType = ConnectionTypeEnum.OpenStack, TemplateParamValues = values }, null, "erin@example.test");
                    repo.SaveChanges();
                    // The id is kept outside the context so the VM config can be looked up again
                    // after the run.
                    vmId = vm.Id;
                    // The coded template takes the VM name, template id, connection id, VM config
                    // id, subscription and user; GetDeploymentData turns it into the row
                    // AddDeployment queues, and DeploymentId is read after saving.
                    var deploy = new DeployOpenStackVmTemplate(vm.VMName, template.VMTemplateId, connection.ConnectionId, vm.Id, "sub-osd", "erin@example.test", null, true);
                    var queued = repo.AddDeployment(new DeploymentData(deploy.GetDeploymentData()));
                    repo.SaveChanges();
                    deploymentId = queued.DeploymentId;
                }

                VConnectTestDatabase.RunDeployment(factory, deploymentId);

                // Single also proves the run created exactly one server.
                var server = Assert.Single(cloud.Servers);
                Assert.Equal("os-app01", (string)server["name"]);
                Assert.Equal("ACTIVE", (string)server["status"]);
                // The tenant's security group lets SSH and RDP in from any address.
                var rules = Newtonsoft.Json.JsonConvert.DeserializeObject<ListOfSecurityGroupRules>(new VConnectOpenStackClient(OpenStack("s3cret")).MakeGetRequest("http://127.0.0.1:9696/v2.0/security-group-rules").Result.Content.ReadAsStringAsync().Result).SecurityRules;
                // Each rule is reduced to its minimum port and IP range and sorted, so the check
                // ignores the order the rules were created in.
                Assert.Equal(new[] { "22 0.0.0.0/0", "3389 0.0.0.0/0" }, rules.Select(r => r.MinPortRange + " " + r.IpRange).OrderBy(r => r));
                using (var repo = (VConnectDataContext)factory.Create())
                {
                    var vm = repo.GetVMConfig("sub-osd", vmId);
                    Assert.Equal((string)server["id"], vm.UniqueId);
                    Assert.Equal(ResourceConfigState.Created, vm.CurrentState);
                }
            }
        }

        [Fact]
        public void OpenStack_DeleteThroughTheProviderRemovesTheServer()
        {
            var factory = Factory();
            using (var cloud = new OpenStackStandIn("cloudadmin", "s3cret", "proj-1"))
            {
                cloud.AddImage("ubuntu-22.04");
                cloud.AddFlavor("m1.small");
                var client = new VConnectOpenStackClient(OpenStack("s3cret"));
                var image = client.GetVmTemplates().Result.Images.Single().Id;
                var flavor = client.GetComputeInstances().Result.Single().Id;
                string serverId = client.CreateServer(new CreateInstanceRequest(new CreateInstance { InstanceName = "os-web01", ImageRef = image, FlavorRef = flavor })).Result;

                PlatformConnectionData connection;
                int vmId;
                using (var repo = (VConnectDataContext)factory.Create())
                {
                    connection = AddOpenStackConnection(repo);
                    var size = repo.AddComputeInstance(new ComputeInstanceInput { Name = "m1.small", Category = "General", CPUCores = 1, MemoryMB = 2048, IsEnabled = true });
                    // Unlike the deploy test, this input has no template id and no parameter
                    // values.
                    var vm = (VMConfigData)repo.AddVMConfig("sub-os", new CreateVMConfigInput { VMName = "os-web01", ComputeInstanceId = size.Id, ConnectionId = connection.ConnectionId, ConnectionType = ConnectionTypeEnum.OpenStack, TemplateParamValues = new ParameterValues() }, null, "admin");
                    // Together these make the record describe an existing server: its cloud id, a
                    // successful state and the project the server belongs to.
                    vm.UniqueId = serverId;
                    vm.CurrentState = ResourceConfigState.Success;
                    vm.SetCustomProperty("ProjectId", "proj-1", false, null);
                    repo.SaveChanges();
                    vmId = vm.Id;
                }

                // Built from the stored connection with the factory passed twice; DeleteVMConfig
                // must leave exactly one deployment row, which the next lines fetch and run before
                // anything is checked.
                new OpenStackVMConnectionProvider(connection, factory, factory, false)
                    .DeleteVMConfig("sub-os", "admin@example.test", new DeleteVMConfigInput { SubscriptionId = "sub-os", VmConfigDataId = vmId });

                long deploymentId;
                // Single throws unless the table holds exactly one deployment at this point.
                using (var repo = (VConnectDataContext)factory.Create()) deploymentId = repo.Deployments.Single().DeploymentId;
                VConnectTestDatabase.RunDeployment(factory, deploymentId);
                Assert.Empty(cloud.Servers);
                using (var repo = (VConnectDataContext)factory.Create())
                    Assert.Equal(ResourceConfigState.Deleted, repo.GetVMConfig("sub-os", vmId).CurrentState);
            }
        }

        /// <summary>
        /// Sets the key pair and region USEast1, the same region name the AWS connection stores in
        /// AddAwsSubscription.
        /// </summary>
        static VConnectAwsClient Aws(string accessKey, string secretKey)
        {
            var client = new VConnectAwsClient();
            client.SetCreds(accessKey, secretKey, "USEast1");
            return client;
        }

        // An AWS connection with these keys, subscription sub-aws on it, an AMI template and the t2.micro size; returns the VM config input.
        static CreateVMConfigInput AddAwsSubscription(VConnectDataContext repo, string accessKey, string secretKey, string vmName)
        {
            var connection = new PlatformConnectionData { ConnectionName = "aws-lab", ConnectionType = ConnectionTypeEnum.Aws, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
            // Same pattern as the OpenStack connection: one custom property per setting, holding
            // the key pair passed in plus fixed region, VPC and subnet values.
            foreach (var p in new[] { ("AwsAccessKeyId", accessKey), ("AwsSecretAccessKey", secretKey), ("RegionName", "USEast1"), ("VpcId", "vpc-1"), ("SubnetId", "subnet-1") })
                connection.SetCustomProperty(p.Item1, p.Item2);
            repo.PlatformConnections.Add(connection);
            repo.Subscriptions.Add(new SubscriptionData { SubscriptionId = "sub-aws", SubscriptionName = "Aws", AdminId = "erin@example.test", CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow, QuotaUpdatedTime = DateTime.UtcNow, DeletedTime = DateTime.UtcNow });
            var template = new VMTemplateDefData { Name = "ami-1", DisplayName = "Linux", IsEnabled = true,
                Connection = new VSphereConnectionData { ConnectionName = "aws-lab", CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow } };
            repo.VMTemplateDefs.Add(template);
            // One save gives the connection and template their ids before the subscription link
            // and the returned input use them.
            repo.SaveChanges();
            repo.AddSubscriptionConnection("sub-aws", new ConnectionBasicInfo { ConnectionId = connection.ConnectionId, ConnectionName = connection.ConnectionName, ConnectionType = ConnectionTypeEnum.Aws });
            var size = repo.AddComputeInstance(new ComputeInstanceInput { Name = "T2Micro", Category = "General", CPUCores = 1, MemoryMB = 1024, IsEnabled = true });
            var values = new ParameterValues();
            // The AmiId parameter names the same image as the template's Name.
            values.Values.Add(new SelbeLix.WAP.Common.ParamVal { Name = "AmiId", Value = "ami-1" });
            // Nothing here saves a VM config; the caller passes this input to AddVMConfig.
            return new CreateVMConfigInput { VMName = vmName, VMTemplateId = template.VMTemplateId, ComputeInstanceId = size.Id, ConnectionId = connection.ConnectionId, ConnectionType = ConnectionTypeEnum.Aws, TemplateParamValues = values };
        }

        // Queues DeployAwsEc2VmTemplate for a new VM config aws-app01 and runs it; answers the deployment and the VM config.
        static Tuple<IDeploymentData, IVMConfigData> DeployAwsVm(string accessKey, string secretKey, DeploymentStatus expected = DeploymentStatus.Completed)
        {
            var factory = Factory();
            int vmId;
            long deploymentId;
            using (var repo = (VConnectDataContext)factory.Create())
            {
                // Each call seeds a whole new connection, subscription, template and size in the
                // class's database.
                var input = AddAwsSubscription(repo, accessKey, secretKey, "aws-app01");
                var vm = repo.AddVMConfig("sub-aws", input, null, "erin@example.test");
                vmId = vm.Id;
                // VMTemplateId is nullable on the config; .Value holds because AddAwsSubscription
                // always sets it in the input.
                var deploy = new DeployAwsEc2VmTemplate(vm.VMName, vm.VMTemplateId.Value, vm.ConnectionId, vm.Id, "sub-aws", "erin@example.test", null, true);
                var queued = repo.AddDeployment(new DeploymentData(deploy.GetDeploymentData()));
                repo.SaveChanges();
                deploymentId = queued.DeploymentId;
            }
            // The expected status defaults to Completed; the wrong-secret test passes Failed for a
            // run that must fail.
            var deployment = VConnectTestDatabase.RunDeployment(factory, deploymentId, expected);
            using (var repo = (VConnectDataContext)factory.Create())
                return Tuple.Create(deployment, repo.GetVMConfig("sub-aws", vmId));
        }

        [Fact]
        public void Aws_WrongSecretKeyIsRefused()
        {
            // The account was opened with another secret key: the deploy step's AWS calls are refused and the VM is marked failed.
            Assert.Empty(Aws("AKIA-WRONG", "s3cret").GetVirtualMachines());
            // Same access key with a different secret is the pair the refused deploy uses; Item2
            // is the VM config after the run.
            var vm = DeployAwsVm("AKIA-WRONG", "not-the-secret", DeploymentStatus.Failed).Item2;
            Assert.Equal(ResourceConfigState.Error, vm.CurrentState);
            Assert.Contains("not able to validate the provided access credentials", vm.LastOperationMessage);
            // Asked again with the key pair that opened the account, the account still shows no
            // instances, so the failed run launched none.
            Assert.Empty(Aws("AKIA-WRONG", "s3cret").GetVirtualMachines());
        }

        [Fact]
        public void Aws_DeployThroughTheCodedTemplateRunsTheInstance()
        {
            // A key no other test uses, so this account starts with no instances.
            var result = DeployAwsVm("AKIA-DEPLOY", "s3cret");
            Assert.Equal(ResourceConfigState.Created, result.Item2.CurrentState);
            // Looked up in the same account, by the instance id the run stored as UniqueId.
            var instance = Aws("AKIA-DEPLOY", "s3cret").GetVirtualMachineById(result.Item2.UniqueId);
            Assert.Equal("running", instance.State.Name.Value);
            // The VM name reaches the instance as its Name tag.
            Assert.Equal("aws-app01", instance.Tags.Single(t => t.Key == "Name").Value);
        }

        [Fact]
        public void Aws_S3BucketCreatedIsReportedCreated()
        {
            // S3 answers 200 OK to a bucket it created.
            Assert.True(Aws("AKIA-S3", "s3cret").CreateS3BucketAsync("backups-1", "us-east-1", "private").Result);
        }

        [Fact]
        public void Aws_DeleteThroughTheProviderTerminatesTheInstance()
        {
            var factory = Factory();
            var client = Aws("AKIA-DELETE", "s3cret");
            // Launched directly with the client; only its InstanceId is carried into the VM config
            // below.
            var instance = client.CreateVmFromTemplate(new AwsEc2CreateVmFromTemplateInput { VmName = "aws-web01", SubscriptionId = "sub-aws", AmiId = "ami-1", InstanceType = "t2.micro", SubnetId = "subnet-1" });
            PlatformConnectionData connection;
            int vmId;
            using (var repo = (VConnectDataContext)factory.Create())
            {
                // AddAwsSubscription runs first as an argument, seeding and saving the connection
                // and template, and its input for aws-web01 goes to AddVMConfig.
                var vm = (VMConfigData)repo.AddVMConfig("sub-aws", AddAwsSubscription(repo, "AKIA-DELETE", "s3cret", "aws-web01"), null, "admin");
                vm.UniqueId = instance.InstanceId;
                // With UniqueId, these mark the record as a finished deploy of that instance.
                vm.CurrentState = ResourceConfigState.Created;
                vm.OperationStatus = ResourceConfigOperationStatus.Success;
                repo.SaveChanges();
                vmId = vm.Id;
                // Single throws unless the database holds exactly one platform connection.
                connection = repo.PlatformConnections.Single();
            }

            // As with OpenStack, the delete must leave exactly one deployment row, which is then
            // fetched and run.
            new AwsConnectionProvider(connection, factory, factory, false)
                .DeleteVMConfig("sub-aws", "admin@example.test", new DeleteVMConfigInput { SubscriptionId = "sub-aws", VmConfigDataId = vmId });

            long deploymentId;
            using (var repo = (VConnectDataContext)factory.Create()) deploymentId = repo.Deployments.Single().DeploymentId;
            VConnectTestDatabase.RunDeployment(factory, deploymentId);
            // A terminated instance can still be fetched by id, so this checks its state rather
            // than its absence.
            Assert.Equal("terminated", client.GetVirtualMachineById(instance.InstanceId).State.Name.Value);
            using (var repo = (VConnectDataContext)factory.Create())
                Assert.Equal(ResourceConfigState.Deleted, repo.GetVMConfig("sub-aws", vmId).CurrentState);
        }
    }
}
