/*
 * Drives the admin's script-authoring endpoints and the tenant cost estimate through the hosted
 * Web API, against this class's own database. AddScriptOperation seeds a tenant, a connection, a
 * VM, a completed deployment and its script operation, and returns the operation id. PostAsAdmin
 * sends that id with edited script text. The job test then polls the job status endpoint with the
 * job id it gets back. The cost test seeds a template, a size and billing settings, answers the
 * single billing call with an HttpListener on the configured endpoint, and checks both what was
 * sent and how the priced meters come back.
 */
using System;
using System.Configuration;
using System.Net.Http;
using System.Threading;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Authoring;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Xunit;
using static SelbeLix.Tests.VConnectApiHost;

namespace SelbeLix.Tests
{
    // The admin's script authoring (AuthoringController, ExecuteScriptJob) through Web API's pipeline;
    // own database selbelix_test_vconnect_authoring_api.
    public class VConnectAuthoringApiTests
    {
        /// <summary>
        /// Both the seeding code and the hosted API are pointed at this database, so rows saved by
        /// one are read by the other.
        /// </summary>
        static readonly DatabaseSetting DbSetting = new DatabaseSetting("127.0.0.1", "selbelix_test_vconnect_authoring_api", "selbelix", "selbelix");

        // A tenant's VM with a completed script operation (Hello.ps1) on a vCenter connection: what an edit starts from.
        static long AddScriptOperation()
        {
            // Seeding runs on a data context separate from the hosted API, so every row must be
            // saved before a request can read it.
            var factory = VConnectTestDatabase.Create(DbSetting);
            using (var repo = (VConnectDataContext)factory.Create())
            {
                repo.Subscriptions.Add(new SubscriptionData { SubscriptionId = "sub-auth", SubscriptionName = "Tenant", AdminId = "tenant@authoring.test", CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow, QuotaUpdatedTime = DateTime.UtcNow, DeletedTime = DateTime.UtcNow });
                var connection = new PlatformConnectionData { ConnectionName = "vc-auth", ConnectionType = ConnectionTypeEnum.VCenter, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
                connection.SetCustomProperty("HostServerUrl", "https://127.0.0.1:18443/sdk");
                connection.SetCustomProperty("UserName", "administrator@vsphere.local");
                connection.SetCustomProperty("Password", "secret");
                repo.PlatformConnections.Add(connection);
                // Saved before the VM is built, so connection.ConnectionId holds its generated
                // key.
                repo.SaveChanges();
                var size = repo.AddComputeInstance(new ComputeInstanceInput { Name = "Small", Category = "General", CPUCores = 1, MemoryMB = 2048, IsEnabled = true });
                var vm = new VMConfigData
                {
                    SubscriptionId = "sub-auth", VMName = "app01", ConnectionId = connection.ConnectionId, ConnectionType = ConnectionTypeEnum.VCenter, ComputeInstanceId = size.Id,
                    CurrentState = ResourceConfigState.Created, DesiredState = ResourceConfigState.Created, OperationStatus = ResourceConfigOperationStatus.Completed,
                    CreateTime = DateTime.UtcNow, LastConfigUpdatedTime = DateTime.UtcNow, LastOperationTime = DateTime.UtcNow
                };
                repo.VMConfigDatas.Add(vm);
                // Saved so vm.Id exists, because the deployment's ResourceId and the operation's
                // inputs carry it as text.
                repo.SaveChanges();
                var deployment = repo.AddDeployment(new DeploymentData(new DeploymentInfo { DeploymentName = "app01-script", ResourceType = DeploymentInfo.ResourceType_VM, ResourceId = vm.Id.ToString(), ResourceName = "app01", OwnerId = "sub-auth", OwnerEmailId = "tenant@authoring.test", Status = DeploymentStatus.Completed, OperationTemplateJson = "{}" }));
                repo.SaveChanges();
                // The input parameters tie the operation to the script file, subscription, VM and
                // connection, with every id serialized as a string.
                var op = new OperationData { DeploymentId = deployment.DeploymentId, OperationName = "Run script", Order = 1, ExecutionStatus = OperationExecutionStatus.Completed, CreatedOn = DateTime.UtcNow, StartTime = DateTime.UtcNow, CompletedTime = DateTime.UtcNow, LastOperationTime = DateTime.UtcNow, InputParametersJson = Newtonsoft.Json.JsonConvert.SerializeObject(new { ScriptFileName = "Hello.ps1", SubscriptionId = "sub-auth", VMConfigDataId = vm.Id.ToString(), ConnectionId = connection.ConnectionId.ToString() }) };
                repo.Operations.Add(op);
                repo.SaveChanges();
                // The generated id is read after the final save; callers pass it on as
                // ExecuteScriptInput.OperationId.
                return op.OperationId;
            }
        }

        // An authoring call as the admin, with the authoring endpoints turned on: they refuse unless the app setting
        // turns them on (the test's App.config leaves it out: set in this process only, in the request's web configuration).
        static T PostAsAdmin<T>(string action, long operationId)
        {
            // For the length of the using block, the host uses this database and treats the caller
            // as a user in the Admin role.
            using (VConnectApiHost.UseDatabase(DbSetting, new ConnectedUserInfo("admin@authoring.test", new[] { "Admin" })))
            using (var client = Client())
            {
                var appSettings = ConfigurationManager.AppSettings;
                // ConfigurationManager.AppSettings is a read-only collection. Clearing its
                // non-public IsReadOnly flag by reflection lets the next line add a key. The
                // change is never undone, so the setting holds for the rest of this process.
                typeof(System.Collections.Specialized.NameObjectCollectionBase).GetProperty("IsReadOnly", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(appSettings, false);
                appSettings["IsAdvancedPowerScript"] = "true";
                // Both actions take the same input and only the action name differs. Read
                // deserializes the response body as T.
                return Read<T>(client.PostAsJsonAsync("test/Authoring/" + action, new ExecuteScriptInput { SubscriptionId = "sub-auth", OperationId = operationId, ScriptText = "Write-Output 'edited'" }).Result);
            }
        }

        [Fact]
        public void Authoring_TheEditedTextIsTheScriptGenerated()
        {
            // GenerateScript returns the script text, which must contain the edited line word for
            // word.
            Assert.Contains("Write-Output 'edited'", PostAsAdmin<string>("GenerateScript", AddScriptOperation()));
        }

        [Fact]
        public void Authoring_EditedScriptOfAVMOperationRunsAsAJob()
        {
            // ExecuteScript does not wait for the script to run: it returns a job whose id is
            // polled below.
            var job = PostAsAdmin<LongRunningJobInfo>("ExecuteScript", AddScriptOperation());

            LongRunningJobStatus status = null;
            using (var client = Client())
                for (int i = 0; i < 100 && !(status = Read<LongRunningJobStatus>(client.GetAsync("test/LongRunningJobs/Status?subscriptionId=sub-auth&jobId=" + job.JobId).Result)).IsComplete; i++) Thread.Sleep(200);
            // The serialized status is the failure message, so a timeout shows the job's last
            // known state.
            Assert.True(status.IsComplete, Newtonsoft.Json.JsonConvert.SerializeObject(status));
            Assert.True(status.ErrorMessage == null, status.ErrorMessage);
            // The edited script runs and writes 'edited', which is no result object (it has no MessageDetails): the job
            // succeeds, recording the script's failed execution result (its message also the job's message), not run as long-running.
            Assert.Equal("OKMessage", status.Result);
            // DataJson holds the script execution result that the job recorded.
            var result = Newtonsoft.Json.Linq.JObject.Parse(status.DataJson);
            Assert.False((bool)result["IsLongRunning"]);
            Assert.False((bool)result["Result"]["IsSuccess"]);
            Assert.Equal(status.SuccessMessage, (string)result["Result"]["Message"]);
            Assert.Contains("No output", status.SuccessMessage);
        }

        [Fact]
        public void CostEstimate_TheBillingApisPricesMappedToTheRequestsVM()
        {
            var factory = VConnectTestDatabase.Create(DbSetting);
            int templateId;
            // The stored BillingApiEndpoint setting and the listener prefix use the same URL, so
            // the estimate's billing call reaches the listener. An HttpListener prefix must end in
            // a slash.
            const string billingUrl = "http://127.0.0.1:18352/";
            using (var repo = (VConnectDataContext)factory.Create())
            {
                // The template is saved together with a new connection row through its Connection
                // navigation. Its DisplayName is what the estimate reports as the VM's template
                // name.
                var template = new VMTemplateDefData { Name = "win2019", DisplayName = "Windows 2019", IsEnabled = true, TemplateParamDefString = "{\"Sections\":[]}", Connection = new VSphereConnectionData { ConnectionName = "vc-cost", CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow } };
                repo.VMTemplateDefs.Add(template);
                // The request below asks for the Small size. Its 2 cores and 4096 MB are what the
                // usage record sent to billing must carry.
                repo.AddComputeInstance(new ComputeInstanceInput { Name = "Small", Category = "General", CPUCores = 2, MemoryMB = 4096, IsEnabled = true });
                // Each tuple is a group, key and value. BillingMeterNames lists the two meters
                // whose values the usage record fills, and the currency settings match what the
                // billing answer returns.
                foreach (var kv in new[] { ("UsageAndBilling", "BillingApiEndpoint", billingUrl), ("UsageAndBilling", "BillingApiKey", "billing"), ("UsageAndBilling", "BillingApiSecret", "secret"), ("UsageAndBilling", "BillingMeterNames", "CPU_CPUAllocationCount-Average,MEMORY_MemoryAllocated-Average"), ("CurrencySettings", "CurrencySymbol", "$"), ("CurrencySettings", "CurrencyText", "USD") })
                    repo.AppSettings.Add(new AppSettingData { Group = kv.Item1, Key = kv.Item2, Value = kv.Item3, LastUpdatedTime = DateTime.UtcNow });
                repo.SaveChanges();
                templateId = template.VMTemplateId;
            }
            // The billing API, played here: it receives the VM's usage record and prices its meters.
            using (var listener = new System.Net.HttpListener())
            {
                listener.Prefixes.Add(billingUrl);
                listener.Start();
                // GetContextAsync serves exactly one request. The continuation answers it and
                // returns the request body, so received.Result later yields what the API sent.
                var received = listener.GetContextAsync().ContinueWith(t =>
                {
                    string body;
                    using (var reader = new System.IO.StreamReader(t.Result.Request.InputStream)) body = reader.ReadToEnd();
                    // Only the CPU meter is priced, at 12.5, under key "0"; the assertions below
                    // expect that price on the request's single VM.
                    var answer = System.Text.Encoding.UTF8.GetBytes("{\"0\":[{\"MeteredResourceName\":\"CPU_CPUAllocationCount-Average\",\"Cost\":12.5,\"CurrencySymbol\":\"$\",\"CurrencyText\":\"USD\"}]}");
                    t.Result.Response.ContentType = "application/json";
                    t.Result.Response.OutputStream.Write(answer, 0, answer.Length);
                    // Closing the response sends it and ends the exchange with the API.
                    t.Result.Response.Close();
                    return body;
                });
                DeploymentRequestCostEstimateOut estimate;
                // This call is made as a tenant, not as the admin used by the authoring tests.
                using (VConnectApiHost.UseDatabase(DbSetting, new ConnectedUserInfo("tenant@authoring.test", new[] { "Tenant" })))
                using (var client = Client())
                    estimate = Read<DeploymentRequestCostEstimateOut>(client.PostAsJsonAsync("test/Tenant/GetDeploymentRequestCostEstimate?subscriptionId=sub-auth", new CreateDeploymentRequestInput { Name = "web", VMDefs = new System.Collections.Generic.List<VirtualMachineDefIn> { new VirtualMachineDefIn { VmName = "web01", VMTemplateId = templateId, ComputeInstanceSize = "Small", VmsCount = 1 } } }).Result);
                // received.Result blocks until the listener's continuation has run. The body is a
                // JSON array holding one usage record per VM.
                var usage = Newtonsoft.Json.Linq.JArray.Parse(received.Result)[0];
                // Resource values are sent as strings, and 2 and 4096 come from the Small size,
                // not from the template.
                Assert.Equal("2", (string)usage["Resources"]["CPU_CPUAllocationCount-Average"]);
                Assert.Equal("4096", (string)usage["Resources"]["MEMORY_MemoryAllocated-Average"]);
                var vm = Assert.Single(estimate.VMDefCostInfo);
                // TemaplateName is spelled as the contract's property is.
                Assert.Equal("Windows 2019", vm.TemaplateName);
                // The 12.5 from the billing answer lands under the same meter name, as a decimal.
                Assert.Equal(12.5m, vm.Resources["CPU_CPUAllocationCount-Average"]);
                Assert.Equal("USD", vm.CurrencyText);
            }
        }
    }
}
