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
    // The portal examples (examples/, issue 21) started as the README says (examples/serve.sh: fastcgi-mono-server4 and
    // nginx, HTTPS on 127.0.0.1), their API stand-ins forwarding to the billing web API (its own WebApiConfig, in-process
    // behind a listener on this class's database). Each request reaches an extension controller's action in the example.
    public class PortalExampleTests : IClassFixture<PortalExampleTests.Examples>
    {
        private const string DbName = "selbelix_test_portalexamples";
        private const string Admin = "https://127.0.0.1:8091/SelbeLixBillingAdmin/";

        public sealed class Examples : IDisposable
        {
            private readonly AzureStackRpTests.BillingApiOnLocalhost api;
            internal static System.Collections.Generic.List<string> Certificates;

            public Examples()
            {
                Assert.True(BillingTestDatabase.Create(DbName, out var error), error);
                // Where the billing API app lies (its invoice controller makes its folders' paths from it), as in BillingApiJobsTests.
                AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
                api = new AzureStackRpTests.BillingApiOnLocalhost(DbName);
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
                AppDomain.CurrentDomain.SetData(".appPath", null);
            }

            private static void Serve(string example, string stop = "")
            {
                var root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", ".."));
                var start = new ProcessStartInfo("bash", "examples/serve.sh " + example + " " + stop) { WorkingDirectory = root, UseShellExecute = false, RedirectStandardOutput = true };
                start.EnvironmentVariables["NO_BUILD"] = "1";
                start.EnvironmentVariables["BILLING_API"] = BillingRpConfiguration.BillingMainRpEndpointBaseUri;
                using (var process = Process.Start(start))
                {
                    var output = process.StandardOutput.ReadToEnd();
                    Assert.True(process.WaitForExit(300000) && process.ExitCode == 0, output);
                }
            }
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

        [Fact]
        public void AzureStackPortal_Home_ShowsTheExtensionDefinition()
        {
            var body = Send("https://127.0.0.1:8093/", get: true).Body;
            Assert.Equal("{\"title\":\"BillingOverview\",\"configuration\":{\"armEndpoint\":\"http://127.0.0.1:8083/\",\"armEndpointUri\":\"http://127.0.0.1:8083/\",\"armApiVersion\":\"2015-01-01\",\"billingRpApiVersion\":\"2016-05-01\"}}", body);
        }
    }
}
