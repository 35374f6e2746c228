using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using SelbeLix.AzureStack.Billing.RP.Web.Common;
using Xunit;

namespace SelbeLix.Tests
{
    // The portal examples (examples/) started as the README says (examples/serve.sh: fastcgi-mono-server4 and
    // nginx, HTTPS on 127.0.0.1), their API stand-ins forwarding to the billing web API (its own WebApiConfig, in-process
    // behind a listener on this class's database). Each request reaches an extension controller's action in the example.
    public class PortalExampleTests : IClassFixture<PortalExampleTests.Examples>
    {
        private const string DbName = "selbelix_test_portalexamples";
        private const string Admin = "https://127.0.0.1:8091/SelbeLixBillingAdmin/";

        public sealed class Examples : IDisposable
        {
            private readonly AzureStackRpTests.BillingApiOnLocalhost api;
            private readonly VConnectTenantApiOnLocalhost vconnect;
            internal static System.Collections.Generic.List<string> Certificates;

            public Examples()
            {
                Assert.True(BillingTestDatabase.Create(DbName, out var error), error);
                // Where the billing API app lies (its invoice controller makes its folders' paths from it), as in BillingApiJobsTests.
                AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
                api = new AzureStackRpTests.BillingApiOnLocalhost(DbName);
                vconnect = new VConnectTenantApiOnLocalhost();
                Serve("wap-admin-portal");
                Serve("wap-tenant-portal");
                Serve("azurestack-portal");
                // The browser's trust in the portals' certificates: the examples' own self-signed ones.
                Certificates = new[] { "wap-admin-portal", "wap-tenant-portal", "azurestack-portal" }.Select(e => new X509Certificate2("/tmp/selbelix-" + e + "/portal.crt").GetCertHashString()).ToList();
            }

            public void Dispose()
            {
                Serve("wap-admin-portal", "stop");
                Serve("wap-tenant-portal", "stop");
                Serve("azurestack-portal", "stop");
                api.Dispose();
                vconnect.Dispose();
                AppDomain.CurrentDomain.SetData(".appPath", null);
            }

            private static void Serve(string example, string stop = "")
            {
                var root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", ".."));
                var start = new ProcessStartInfo("bash", "examples/serve.sh " + example + " " + stop) { WorkingDirectory = root, UseShellExecute = false, RedirectStandardOutput = true };
                start.EnvironmentVariables["NO_BUILD"] = "1";
                start.EnvironmentVariables["BILLING_API"] = BillingRpConfiguration.BillingMainRpEndpointBaseUri;
                start.EnvironmentVariables["VCONNECT_API"] = VConnectTenantApiOnLocalhost.Address;
                using (var process = Process.Start(start))
                {
                    var output = process.StandardOutput.ReadToEnd();
                    Assert.True(process.WaitForExit(300000) && process.ExitCode == 0, output);
                }
            }
        }

        // The vConnect API's TenantController (its own assembly, errors with their details as VConnectTenantApiTests has them) in-process
        // behind a listener, where the WAP stand-in forwards subscriptions/<id>/services/selbelix-vconnect/<action>. The app's
        // route templates are hidden numbers, so this host routes the tenant client's direct form subscriptions/{subscriptionId}/{action}
        // (SelbeLixTenantClient.TenantControllerUrlFormat2), and puts in each request's context what SelbeLixApi's sign-in puts there.
        internal sealed class VConnectTenantApiOnLocalhost : IDisposable
        {
            internal const string Address = "http://127.0.0.1:18092/";
            internal static readonly SelbeLix.WAP.Common.DatabaseSetting Db = new SelbeLix.WAP.Common.DatabaseSetting("127.0.0.1", "selbelix_test_portal_vconnect", "selbelix", "selbelix");
            private readonly HttpListener listener = new HttpListener();
            private readonly HttpClient api;

            public VConnectTenantApiOnLocalhost()
            {
                VConnectTestDatabase.Create(Db);
                var config = new System.Web.Http.HttpConfiguration { IncludeErrorDetailPolicy = System.Web.Http.IncludeErrorDetailPolicy.Always };
                config.Services.Replace(typeof(System.Web.Http.Dispatcher.IAssembliesResolver), new TenantAssembly());
                System.Web.Http.HttpRouteCollectionExtensions.MapHttpRoute(config.Routes, "tenant", "subscriptions/{subscriptionId}/{action}", new { controller = "Tenant" });
                api = new HttpClient(new System.Web.Http.HttpServer(config));
                AppDomain.CurrentDomain.SetData(".appVPath", "/");
                listener.Prefixes.Add(Address);
                listener.Start();
                new System.Threading.Thread(Serve) { IsBackground = true }.Start();
            }

            private sealed class TenantAssembly : System.Web.Http.Dispatcher.IAssembliesResolver
            {
                public System.Collections.Generic.ICollection<System.Reflection.Assembly> GetAssemblies() => new[] { typeof(SelbeLix.WAP.VConnect.Api.Controllers.TenantController).Assembly };
            }

            private void Serve()
            {
                while (true)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    System.Web.HttpContext.Current = new System.Web.HttpContext(new System.Web.Hosting.SimpleWorkerRequest("/", AppDomain.CurrentDomain.BaseDirectory, "", "", new StringWriter()));
                    System.Web.HttpContext.Current.Items[SelbeLix.WAP.VConnect.Api.Utility.HttpContextItemKeyConstants.ConfigSetting] = new SelbeLix.WAP.VConnect.Api.ConfigSetting { Name = "default", DbSetting = Db };
                    var user = context.Request.Headers["AuthenticatedUserName"];
                    System.Web.HttpContext.Current.Items[SelbeLix.WAP.VConnect.Api.Utility.HttpContextItemKeyConstants.CurrentUser] = user;
                    System.Web.HttpContext.Current.Items[SelbeLix.WAP.VConnect.Api.Utility.HttpContextItemKeyConstants.ConnectedUserInfo] = new SelbeLix.WAP.VConnect.DataContracts.Roles.ConnectedUserInfo(user, new System.Collections.Generic.List<string>());
                    var request = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), context.Request.Url);
                    if (context.Request.HasEntityBody)
                    {
                        request.Content = new StreamContent(context.Request.InputStream);
                        request.Content.Headers.TryAddWithoutValidation("Content-Type", context.Request.ContentType);
                    }
                    var response = api.SendAsync(request).Result;
                    var body = response.Content == null ? new byte[0] : response.Content.ReadAsByteArrayAsync().Result;
                    context.Response.StatusCode = (int)response.StatusCode;
                    context.Response.ContentType = response.Content?.Headers.ContentType?.ToString();
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                    System.Web.HttpContext.Current = null;
                }
            }

            public void Dispose() => listener.Close();
        }

        private static (HttpStatusCode Status, string Body) Send(string url, HttpContent content = null, bool get = false)
        {
            using (var handler = new HttpClientHandler { ServerCertificateCustomValidationCallback = (m, cert, chain, errors) => Examples.Certificates.Contains(cert.GetCertHashString()) })
            using (var client = new HttpClient(handler) { Timeout = TimeSpan.FromMinutes(3) })
            {
                var response = get ? client.GetAsync(url).Result : client.PostAsync(url, content ?? new StringContent("")).Result;
                return (response.StatusCode, response.Content.ReadAsStringAsync().Result);
            }
        }

        private static StringContent Json(string json) => new StringContent(json, Encoding.UTF8, "application/json");

        [Fact]
        public void PricingProfiles_Listed()
        {
            Assert.Contains("\"ProfileName\":\"default\"", Send(Admin + "ListPricingProfile").Body);
        }

        [Fact]
        public void Invoices_ListedEmpty()
        {
            var body = Send(Admin + "GetInvoices?isSendAllInvoices=true").Body;
            Assert.True(body == "{\"data\":[],\"isComplete\":true,\"partialErrors\":null}", body);
        }

        [Fact]
        public void Dashboard_Counts()
        {
            Assert.Contains("\"ActiveUsersCount\":0", Send(Admin + "GetDashboardData").Body);
        }

        [Fact]
        public void Credits_AddedForAUser()
        {
            Assert.Equal("\"Success\"", Send(Admin + "AddUserCredits", Json("{\"UserId\":\"portal@example.test\",\"CreditBalance\":25}")).Body);
            var balance = Send(BillingRpConfiguration.BillingMainRpEndpointBaseUri + "api/credits/azurepack/CurrentBalance?userId=portal@example.test", get: true).Body;
            Assert.Contains("\"Result\":25", balance);
        }

        [Fact]
        public void Agents_ListedWithTheReportingAgent()
        {
            Send(BillingRpConfiguration.BillingMainRpEndpointBaseUri + "admin/Agent/UpdateAgentStatus", Json("{\"ComputerName\":\"portal-agent-1\",\"AgentType\":\"BillingAgent\",\"Status\":1}"));
            Assert.Contains("\"ComputerName\":\"portal-agent-1\"", Send(Admin + "GetAgents").Body);
        }

        [Fact]
        public void NotificationRule_RefusedByTheLicenceCheck()
        {
            var (status, body) = Send(Admin + "AddNotificationRule", Json("{\"DisplayName\":\"portal rule\",\"RuleProviderId\":\"LowCreditValue\",\"Applicability\":\"AllSubscriptions\",\"NotificationEmails\":\"ops@portal.example\",\"IsEnabled\":true,"
                + "\"RuleParams\":[{\"Key\":\"CreditBalanceLessThan\",\"Value\":\"10\"},{\"Key\":\"CreditBalanceGreaterThan\",\"Value\":\"0\"}]}"));
            Assert.Equal(HttpStatusCode.InternalServerError, status);
            Assert.Contains("No valid license for Core: MaxNotificationRules is not allowed.", body);
            Assert.Contains("\"data\":[]", Send(Admin + "ListNotificationRules").Body);
        }

        [Fact]
        public void CspCustomerProfiles_ListedEmpty()
        {
            Assert.Equal("[]", Send(Admin + "GetAllCspCustomerProfiles").Body);
        }

        [Fact]
        public void LicenceFeatures_NoneEnabledAndTrialOffered()
        {
            var body = Send(Admin + "GetEnabledFeatures").Body;
            Assert.True(body.Contains("\"EnabledFeatures\":[]") && body.Contains("\"IsShowRequestTrialLicense\":\"True\""), body);
        }

        [Fact]
        public void PaymentPostback_OtherThanASale_Refused()
        {
            var form = new FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("req_transaction_type", "void"), new System.Collections.Generic.KeyValuePair<string, string>("req_reference_number", "1") });
            Assert.Equal("{\"message\":\"Unknown Transaction Type: void\"}", Send(Admin + "PaymentPostback", form).Body);
        }

        [Fact]
        public void SettingsGroups_EachWithItsTabRenderedByTheExtensionsView()
        {
            var body = Send(Admin + "GetSettingGroups").Body;
            var database = Newtonsoft.Json.Linq.JObject.Parse(body)["data"].First(g => (string)g["Name"] == "DBSettings");
            Assert.Contains("<div class=\"settings-tab\" data-group=\"DBSettings\">", (string)database["Html"]);
            Assert.Contains("data-link=\"{:data.Entity.DatabaseServer:}\"", (string)database["Html"]);
        }

        [Fact]
        public void PaymentPostback_SaleOfAnInvoice_ThePaymentPageSaysUnpaid()
        {
            Func<SelbeLix.WAP.Billing.Persistence.Sql.BillingDbContext> db = () => new SelbeLix.WAP.Billing.Persistence.Sql.BillingDbContext("Data Source=127.0.0.1;Initial Catalog=" + DbName + ";User ID=selbelix;Password=selbelix");
            // The payment services scan the billing API's bin/PaymentGateways for gateway plug-ins (as BillingApiJobsTests).
            Assert.True(PaymentsTests.AcmePlugIn.Value);
            long id;
            using (var context = db())
            {
                context.AddInvoiceLineItems(new SelbeLix.WAP.Billing.Persistence.Sql.BillingInvoiceData { SubscriptionId = "sub-portal-pay", AccountUserId = "payer@portal.example", InvoiceStartTime = new DateTime(2026, 9, 1),
                    InvoiceEndTime = new DateTime(2026, 10, 1), InvoiceCreatedTime = new DateTime(2026, 10, 1), ISOCurrencySymbol = "USD", CurrencySymbol = "$", LineItems = new System.Collections.Generic.List<SelbeLix.WAP.Billing.Persistence.Sql.BillingInvoiceLineItemData>() });
                context.SaveChanges();
                id = context.BillingInvoices.Single(i => i.SubscriptionId == "sub-portal-pay").Id;
            }
            try
            {
                // The gateway's postback of a sale: the invoice's owner has no basic profile yet, so the payment isn't taken.
                var form = new FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("req_transaction_type", "sale"), new System.Collections.Generic.KeyValuePair<string, string>("req_reference_number", id.ToString()) });
                var (status, body) = Send(Admin + "PaymentPostback", form);
                Assert.True(status == HttpStatusCode.OK && body.Contains("not paid") && body.Contains("You are yet to setup your Basic Profile."), body);
                Assert.Contains("href=\"/#Workspaces/SelbeLixBillingAdminExtension/InvoicesListTab\"", body);
            }
            finally
            {
                using (var context = db())
                {
                    context.BillingInvoices.Remove(context.BillingInvoices.Single(i => i.Id == id)); // the invoices list stays empty for Invoices_ListedEmpty
                    context.SaveChanges();
                }
            }
        }

        [Fact]
        public void ActivationFile_Over10MB_Refused()
        {
            var upload = new MultipartFormDataContent { { new ByteArrayContent(new byte[10 * 1024 * 1024 + 1]), "file", "activation.txt" } };
            Assert.Equal("{\"message\":\"Too big to be true\"}", Send(Admin + "UploadActivationFile", upload).Body);
        }

        [Fact]
        public void ResourceProvider_RegisteredInWap_ThenTheAdminSettingsShowTheDatabase()
        {
            var registered = Send(Admin + "RegisterResourceProvider", Json("{\"EndpointAddress\":\"" + BillingRpConfiguration.BillingMainRpEndpointBaseUri + "\",\"Username\":\"selbelix\",\"Password\":\"selbelix\"}"));
            Assert.True(registered.Status == HttpStatusCode.OK && registered.Body.Contains("\"Name\":\"selbelix-billing\""), registered.Body);
            var settings = Send(Admin + "AdminSettings").Body;
            Assert.True(settings.Contains("\"IsRPRegistered\":true") && settings.Contains("\"DatabaseName\":\"" + DbName + "\""), settings);
        }

        [Fact]
        public void TenantPortal_CoAdminTab_ShownByTheSubscriptionsQuotaSetting()
        {
            Assert.Equal("True", Send("https://127.0.0.1:8092/SelbeLixBillingTenantSettings/IsUsageAndBillingEnabledForCoAdmins", get: true).Body.Trim());
        }

        private const string VConnectTenant = "https://127.0.0.1:8092/VConnectTenantExtension/";
        private const string TenantSubscription = "5a1c0de0-0000-4000-8000-000000000021"; // the tenant's subscription in the WAP stand-in's store

        // A VM of the tenant's subscription on a vCenter connection, stored in the vConnect API's database.
        private static int SeedTenantVm(string vmName)
        {
            using (var repo = (SelbeLix.WAP.VConnect.Api.DataContext.VConnectDataContext)new SelbeLix.WAP.VConnect.Common.VConnectRepositoryFactory(VConnectTenantApiOnLocalhost.Db).Create())
            {
                var connection = new SelbeLix.WAP.VConnect.Api.Data.PlatformConnectionData { ConnectionName = "vc-" + vmName, ConnectionType = SelbeLix.WAP.VConnect.Public.Contracts.ConnectionTypeEnum.VCenter, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
                repo.PlatformConnections.Add(connection);
                if (!repo.Subscriptions.Any(s => s.SubscriptionId == TenantSubscription))
                    repo.Subscriptions.Add(new SelbeLix.WAP.VConnect.Api.Data.SubscriptionData { SubscriptionId = TenantSubscription, SubscriptionName = "Tenant billing", AdminId = "owner@tenant.example", CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow, QuotaUpdatedTime = DateTime.UtcNow, DeletedTime = DateTime.UtcNow });
                repo.SaveChanges();
                var size = repo.AddComputeInstance(new SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM.ComputeInstanceInput { Name = "Small-" + vmName, Category = "General", CPUCores = 1, MemoryMB = 2048, IsEnabled = true });
                var vm = new SelbeLix.WAP.VConnect.Api.Data.VMConfigData
                {
                    SubscriptionId = TenantSubscription, VMName = vmName, ConnectionId = connection.ConnectionId, ConnectionType = SelbeLix.WAP.VConnect.Public.Contracts.ConnectionTypeEnum.VCenter, ComputeInstanceId = size.Id,
                    CurrentState = SelbeLix.WAP.VConnect.Public.Contracts.Provider.ResourceConfigState.Created, DesiredState = SelbeLix.WAP.VConnect.Public.Contracts.Provider.ResourceConfigState.Created,
                    CreateTime = DateTime.UtcNow, LastConfigUpdatedTime = DateTime.UtcNow, LastOperationTime = DateTime.UtcNow
                };
                repo.VMConfigDatas.Add(vm);
                repo.SaveChanges();
                return vm.Id;
            }
        }

        [Fact]
        public void TenantPortal_VMPowerOperation_ThroughTheTenantClient_RefusedByTheVConnectLicenceCheck()
        {
            var vmId = SeedTenantVm("app-power");
            var (status, body) = Send(VConnectTenant + "VMPowerOperation", Json("{\"subscriptionId\":\"" + TenantSubscription + "\",\"vmOperationInput\":{\"SubscriptionId\":\"" + TenantSubscription + "\",\"VMConfigId\":" + vmId + ",\"Operation\":\"PowerOff\"}}"));
            Assert.True(status == HttpStatusCode.InternalServerError && body.Contains("No valid product licence is activated."), body);
        }

        [Fact]
        public void TenantPortal_CreateVirtualMachine_ThroughTheTenantClient_RefusedByTheVConnectLicenceCheck()
        {
            var (status, body) = Send(VConnectTenant + "CreateVirtualMachine", Json("{\"subscriptionId\":\"" + TenantSubscription + "\",\"input\":{\"VMName\":\"app-new\",\"ConnectionId\":1,\"ConnectionType\":\"VCenter\",\"ComputeInstanceId\":1}}"));
            Assert.True(status == HttpStatusCode.InternalServerError && body.Contains("No valid product licence is activated."), body);
        }

        [Fact]
        public void AzureStackPortal_Home_ShowsTheExtensionDefinition()
        {
            var body = Send("https://127.0.0.1:8093/", get: true).Body;
            Assert.Equal("{\"title\":\"BillingOverview\",\"configuration\":{\"armEndpoint\":\"http://127.0.0.1:8083/\",\"armEndpointUri\":\"http://127.0.0.1:8083/\",\"armApiVersion\":\"2015-01-01\",\"billingRpApiVersion\":\"2016-05-01\"}}", body);
        }
    }
}
