/*
 * Exercises the billing web API's controllers over HTTP. Each test builds an in-memory HttpServer
 * from the API's WebApiConfig, its exception filter, its Unity resolver on a child container and
 * an assemblies resolver limited to the API's own assembly. A class fixture creates one migrated
 * database shared by every test and points the API at it through the key-value store. Tests seed
 * rows with BillingDbContext and call routes with HttpClient, or with the admin and tenant clients
 * through URL-rewriting handlers. They then check response text and stored state. Two tests
 * instead start a separately served API and reach it over a real port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Reflection;
using System.Web.Http;
using System.Web.Http.Dispatcher;
using SelbeLix.Billing.WAP.Alerts.Mappers;
using SelbeLix.Billing.WAP.Alerts.RuleProviders;
using Microsoft.WindowsAzure.Server.AdminManagement;
using Microsoft.WindowsAzure.Server.Management;
using SelbeLix.WAP.Billing.Api;
using SelbeLix.WAP.Billing.ApiClient;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Alerts;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.Billing.WAP.Settings;
using SelbeLix.WAP.Billing.Common.Contracts.API;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.WAPContracts;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Common;
using System.Security.Cryptography;
using System.Text;
using SelbeLix.Payment.CyberSource.DataContracts;
using SelbeLix.Payment.Services;
using Xunit;

namespace SelbeLix.Tests
{
    // The billing web API's jobs over HTTP: its own WebApiConfig hosted in-process on a migrated database.
    public class BillingApiJobsTests : IClassFixture<BillingApiJobsTests.MigratedDatabase>
    {
        /// <summary>
        /// The fixture's database; ConnectionString reaches the same database directly, so tests
        /// can seed rows and read back what the API wrote.
        /// </summary>
        private const string DbName = "selbelix_test_billingapijobs";
        private const string ConnectionString = "Data Source=127.0.0.1;Initial Catalog=" + DbName + ";User ID=selbelix;Password=selbelix";

        // A migrated database, made the app's database the way its RP database settings are kept
        // (DatabaseServer/Name/User/Password in the local key-value store), taken out again at the end.
        public class MigratedDatabase : IDisposable
        {
            /// <summary>
            /// The four keys and values by which the API finds its database; Dispose removes
            /// exactly these keys.
            /// </summary>
            private static readonly Dictionary<string, string> Settings = new Dictionary<string, string>
                { { "DatabaseServer", "127.0.0.1" }, { "DatabaseName", DbName }, { "DatabaseUser", "selbelix" }, { "DatabasePassword", "selbelix" } };
            /// <summary>
            /// Set once by the constructor and asserted by each test's constructor, so a failed
            /// creation fails every test with Error as its message rather than with later,
            /// unrelated errors.
            /// </summary>
            public readonly bool Initialized;
            public readonly string Error;

            public MigratedDatabase()
            {
                Initialized = BillingTestDatabase.Create(DbName, out Error);
                // Calling Dispose here clears keys of these names left by an earlier run, so the
                // adds that follow start with none of them present; the same method runs again
                // when xUnit disposes the fixture after the class's last test.
                Dispose();
                foreach (var setting in Settings) KeyValueDataStore.Data.Add(new KeyValueSetting(setting.Key, setting.Value));
            }

            public void Dispose()
            {
                // Only keys that exist are deleted, so this works both before the adds and at the
                // end without meeting a missing key.
                foreach (var key in Settings.Keys.Where(k => KeyValueDataStore.Data.Get().Any(s => s.Key == k)))
                    KeyValueDataStore.Data.Delete(key);
            }
        }

        private readonly MigratedDatabase _database;

        /// <summary>
        /// xUnit passes the one fixture instance that every test of this class shares.
        /// </summary>
        public BillingApiJobsTests(MigratedDatabase database)
        {
            _database = database;
            Assert.True(_database.Initialized, _database.Error);
        }

        /// <summary>
        /// Each call builds a new server and configuration, so no test shares handler state with
        /// another; the base address only serves to resolve the relative routes.
        /// </summary>
        private static HttpClient Client() => new HttpClient(ServerOf()) { BaseAddress = new Uri("http://localhost/") };

        private static HttpServer ServerOf()
        {
            var config = new HttpConfiguration();
            // Register runs first, so the filter, resolver and services set below add to or
            // replace what it configured.
            WebApiConfig.Register(config);
            // What Register adds to the application's (global) configuration.
            config.Filters.Add(new SelbeLixExceptionHandler());
            // What UnityWebActivator sets on it: the app's Unity resolver (controllers' [Dependency] services), here on a
            // child of the app's container, as the server's disposal disposes its resolver's container.
            config.DependencyResolver = (System.Web.Http.Dependencies.IDependencyResolver)Activator.CreateInstance(
                typeof(WebApiConfig).Assembly.GetType("SelbeLix.WAP.Billing.Api.WebApiUnityDependencyResolver"), UnityConfig.GetConfiguredContainer().CreateChildContainer());
            // Controllers of this app only (the test process holds other apps' controllers of the same names).
            config.Services.Replace(typeof(IAssembliesResolver), new ApiAssembly());
            return new HttpServer(config);
        }

        /// <summary>
        /// Hands Web API only the API's assembly when it looks for controller types.
        /// </summary>
        private class ApiAssembly : IAssembliesResolver
        {
            public ICollection<Assembly> GetAssemblies() => new[] { typeof(WebApiConfig).Assembly };
        }

        /// <summary>
        /// Reads the body, then asserts that success matches the expectation: true requires a 2xx
        /// status and false requires any other status. The status and body form the failure
        /// message, and the body is returned for further checks. A response with no content gives
        /// an empty string.
        /// </summary>
        private static async Task<string> Body(HttpResponseMessage response, bool success = true)
        {
            var body = response.Content == null ? "" : await response.Content.ReadAsStringAsync();
            Assert.True(response.IsSuccessStatusCode == success, response.StatusCode + ": " + body);
            return body;
        }

        private static BillingDbContext Db() => new BillingDbContext(ConnectionString);

        /// <summary>
        /// Seeds a subscription and its one-month invoice with a single line of 10 units at 0.5, an
        /// amount of 5, and returns the invoice id. The id is looked up by subscription id with
        /// Single, so each caller must pass a subscription id that no other invoice in the shared
        /// database uses.
        /// </summary>
        private static long AddInvoice(string subscriptionId, string userId)
        {
            var end = new DateTime(2026, 10, 1);
            using (var db = Db())
            {
                db.Add(new SubscriptionData { SubscriptionId = subscriptionId, PlanName = "Plan " + subscriptionId, AdminId = userId });
                var invoice = new BillingInvoiceData
                {
                    SubscriptionId = subscriptionId, AccountUserId = userId, InvoiceStartTime = end.AddMonths(-1), InvoiceEndTime = end,
                    InvoiceCreatedTime = end, ISOCurrencySymbol = "USD", CurrencySymbol = "$",
                    LineItems = new List<BillingInvoiceLineItemData> { new BillingInvoiceLineItemData { Description = "Disk GB", Quantity = 10, UnitPrice = 0.5m, Amount = 5m } }
                };
                // The invoice is passed together with its line items, and SaveChanges must run
                // before the id can be read back.
                db.AddInvoiceLineItems(invoice);
                db.SaveChanges();
                return db.BillingInvoices.Single(i => i.SubscriptionId == subscriptionId).Id;
            }
        }

        /// <summary>
        /// Calls the hooks that WAP uses around subscription and add-on changes: deletes answered
        /// with Forbidden or OK, a plan price lookup and a notification post.
        /// </summary>
        [Fact]
        public async Task WapHooks_DeleteDeclinedWhileCommitted_NotificationsAccepted()
        {
            using (var db = Db())
            {
                db.Add(new SubscriptionData { SubscriptionId = "sub-api-free", PlanName = "Hook plan", AdminId = "ivy@billing.test" });
                // This subscription's commitment ends three months from now, while the other has
                // none.
                db.Add(new SubscriptionData { SubscriptionId = "sub-api-committed", PlanName = "Hook plan", AdminId = "ivy@billing.test", CommitmentExpiryDate = DateTime.UtcNow.AddMonths(3) });
                db.SaveChanges();
            }
            InitWap();
            using (var client = Client())
            {
                // One committed until a later date may not.
                var declined = await client.PostAsJsonAsync("BillingAdapter/subscriptions", new UsageEvent<Subscription> { Method = "DELETE", Entity = new Subscription { SubscriptionID = "sub-api-committed" } });
                // A refused delete is answered with 403 Forbidden, and the body is passed as the
                // failure message.
                Assert.True(declined.StatusCode == HttpStatusCode.Forbidden, await Body(declined, false));

                // An add-on whose billing quota blocks its deletion (in the WAP stand-in) is kept.
                var wap = InitWap();
                var plan = await wap.CreatePlanAsync(new Plan { DisplayName = "Hook plan" });
                // The billing service's quota, with IsAllowedToDeleteAddOn set to false, is
                // attached to the add-on created next.
                var quota = new ServiceQuota { ServiceName = SelbeLixBillingAdminClient.RegisteredServiceName, Settings = { new ServiceQuotaSetting { Key = "IsAllowedToDeleteAddOn", Value = "false" } } };
                var addOn = await wap.CreateAddOnAsync(new PlanAddOn { DisplayName = "Hook add-on", ServiceQuotas = { quota } });
                // The subscription is provisioned in WAP on the new plan and then subscribed to
                // the add-on, so the hook below finds the add-on under that subscription.
                var wapSub = await wap.ProvisionSubscriptionAsync(new AzureProvisioningInfo { PlanId = plan.Id, AccountAdminLiveEmailId = "ivy@billing.test" });
                await wap.SubscribeToAddOn(wapSub.SubscriptionID, new PlanAddOnReference { AddOnId = addOn.Id });
                var addOnDelete = new UsageEvent<PlanAddOnReference> { Method = "DELETE", EntityParentId = wapSub.SubscriptionID, Entity = new PlanAddOnReference { AddOnId = addOn.Id } };
                // The expected message is written with no-break spaces between its words, so a
                // version with plain spaces would not match.
                Assert.Contains("Quota\u00A0validation\u00A0failed", await Body(await client.PostAsJsonAsync("BillingAdapter/subscriptionAddons", addOnDelete), false));
                // A subscription without a commitment may be deleted.
                var delete = new UsageEvent<Subscription> { Method = "DELETE", Entity = new Subscription { SubscriptionID = "sub-api-free" } };
                // A delete that is allowed answers with a body containing OK.
                Assert.Contains("OK", await Body(await client.PostAsJsonAsync("BillingAdapter/subscriptions", delete)));
                Assert.Contains("N/A", await Body(await client.GetAsync("BillingAdapter/planPrice?id=plan-1&region=default&username=ivy@billing.test")));

                var notification = new UsageEvent<WapSubscription> { Method = "POST", Entity = new WapSubscription { SubscriptionId = "sub-api-free" } };
                // The notification is accepted with 204 No Content.
                Assert.Equal(HttpStatusCode.NoContent, (await client.PostAsJsonAsync("notifications/subscriptions", notification)).StatusCode);
            }
        }

        // What the app's start does for a WAP deployment (WebAppLifecycleEventHandler.InitCoreSettings), with the WAP admin sign-in set.
        private static AdminManagementClient InitWap()
        {
            // The settings are read from the database's app settings, then the WAP endpoints and
            // sign-in are overwritten on the object before the helper is initialised; the context
            // stays open until that call returns.
            using (var db = Db())
                WAPAdminHelper.InitWAPHelper(new CoreSettings(new SettingsReader(db.GetAppSettings()))
                    { WindowsAuthSiteEndPoint = "http://127.0.0.1:30072/", WAPAdminEndpointUrl = "http://127.0.0.1:30004/", WAPAdminUserName = "admin", WAPAdminUserPassword = "admin" });
            // The admin client comes from the helper just initialised, so it uses the endpoint and
            // sign-in set above.
            return WAPAdminHelper.GetWAPHelper().GetAdminClient();
        }

        // The admin client as the WAP admin API forwards it: services/<name>/... reaches the billing API's admin/... routes.
        private class WapForwarder : MessageProcessingHandler
        {
            /// <summary>
            /// The in-memory server is the inner handler, so rewritten requests go straight to it.
            /// </summary>
            public WapForwarder(HttpMessageHandler inner) : base(inner) { }
            protected override HttpRequestMessage ProcessRequest(HttpRequestMessage request, System.Threading.CancellationToken token)
            {
                // For example …/services/<name>/MeteredPricing/GetMeteredPricingData becomes
                // …/admin/MeteredPricing/GetMeteredPricingData; a URI without that segment passes
                // unchanged.
                request.RequestUri = new Uri(request.RequestUri.AbsoluteUri.Replace("/services/" + SelbeLixBillingAdminClient.RegisteredServiceName + "/", "/admin/"));
                return request;
            }
            /// <summary>
            /// Responses are returned as they are, status and body included.
            /// </summary>
            protected override HttpResponseMessage ProcessResponse(HttpResponseMessage response, System.Threading.CancellationToken token) => response;
        }

        /// <summary>
        /// The base address and the handler's rewrite together yield the API's admin routes; each
        /// call builds a new server.
        /// </summary>
        private static SelbeLixBillingAdminClient AdminClient() => new SelbeLixBillingAdminClient(new Uri("http://localhost/"), new WapForwarder(ServerOf()));

        // What WAP does with the tenant client's requests: "{subscription}/services/selbelix-billing/..." reaches the API as "subscriptions/{subscription}/...".
        private class TenantForwarder : MessageProcessingHandler
        {
            public TenantForwarder(HttpMessageHandler inner) : base(inner) { }
            protected override HttpRequestMessage ProcessRequest(HttpRequestMessage request, System.Threading.CancellationToken token)
            {
                // The two replacements run in order: the host prefix first gains subscriptions/,
                // then the services/<name>/ segment is cut. So
                // <subscription>/services/<name>/UserProfile/… becomes
                // subscriptions/<subscription>/UserProfile/….
                request.RequestUri = new Uri(request.RequestUri.AbsoluteUri.Replace("http://localhost/", "http://localhost/subscriptions/").Replace("/services/" + SelbeLixBillingAdminClient.RegisteredServiceName + "/", "/"));
                return request;
            }
            protected override HttpResponseMessage ProcessResponse(HttpResponseMessage response, System.Threading.CancellationToken token) => response;
        }

        [Fact]
        public async Task MeteredPricing_ImportedThenReadThroughTheAdminClient()
        {
            int profileId;
            // The migrated database is expected to hold exactly one profile named default; Single
            // throws if there are none or several.
            using (var db = Db()) profileId = db.ListPricingProfileData().Single(p => p.ProfileName == "default").Id;
            using (var client = Client())
            {
                // Imported as the Azure Stack meters are (adding one checks its formula with JScript, which Mono doesn't ship).
                var meters = "[{\"ProviderName\":\"apiprov\",\"ServiceType\":\"vm\",\"MeteredResourceName\":\"cpu\",\"MeteredResourceDisplayName\":\"CPU\",\"MonthlyUnitPrice\":2.5,\"Region\":\"default\"}]";
                // Body only asserts that the import succeeded; the price is then read back through
                // the admin client, which reaches the same admin routes by way of WapForwarder.
                await Body(await client.PostAsJsonAsync("admin/MeteredPricing/UpdateAzureStackMeters", new ImportMeterResourceIn { PricingprofileId = profileId, JsonContent = meters }));
            }
            var admin = AdminClient();
            // Single requires exactly one price for this provider, service type and resource
            // across the shared database, which names used only by this test ensure.
            var price = (await admin.ListMeteredPricingForResource("apiprov", "vm", "cpu")).Single();
            Assert.Equal(2.5m, price.MonthlyUnitPrice);
            // The id taken from the list fetches the single record, whose display name came from
            // the imported JSON.
            Assert.Equal("CPU", (await admin.GetMeteredPricingData(price.Id)).MeteredResourceDisplayName);
        }

        [Fact]
        public async Task BillingQuota_AddedAndListed_AndASubscriptionMapped()
        {
            using (var client = Client())
            {
                // The quota's name travels in the query string and its settings in the JSON body;
                // the returned status is only checked for success.
                var added = await client.PostAsJsonAsync("admin/BillingQuota/AddBillingQuota?name=api-quota", new BillingQuotaSettings { EnableEmailNotification = true });
                var status = await Body(added);
                Assert.Contains("api-quota", await Body(await client.GetAsync("admin/BillingQuota/GetBillingQuotaList")));

                // The mapping ties the external id to the registered subscription id, and both
                // must appear in the full mapping list read back.
                await Body(await client.PostAsJsonAsync("admin/SubscriptionMapper/AddSubscriptionMapping", new SubscriptionMapperIn { ExternalSubscriptionId = "ext-api-1", RegisteredSubscriptionId = "sub-api-mapped" }));
                var mappings = await Body(await client.GetAsync("admin/SubscriptionMapper/GetAllSubscriptionMappingOut"));
                Assert.Contains("ext-api-1", mappings);
                Assert.Contains("sub-api-mapped", mappings);
            }
        }

        [Fact]
        public async Task CustomUsage_CollectedThenListed_AndTheAggregationStatus()
        {
            using (var client = Client())
            {
                // One hour of usage, 1.5 on one resource, is recorded through a GET that carries
                // every value in the query string; the times are UTC.
                await Body(await client.GetAsync("admin/CustomUsageCollector/CollectSimpleUsage?subscriptionId=sub-api-usage&provider=apicustom&service=backup" +
                    "&startTime=2026-11-02T00:00:00Z&endTime=2026-11-02T01:00:00Z&resourceName=vault-1&meterName=GB&meterValue=1.5"));
                // The listing window spans the days around the recorded hour, so the record falls
                // inside it.
                var records = await Body(await client.GetAsync("admin/CustomUsageCollector/GetCustomUsageRecords?provider=apicustom&service=backup&startTime=2026-11-01&endTime=2026-11-03"));
                Assert.Contains("vault-1", records);
                Assert.Contains("1.5", records);

                // Only the presence of a States property in the status JSON is checked, whatever
                // state the aggregation is in.
                Assert.Contains("\"States\"", await Body(await client.GetAsync("admin/AdminBillingUsage/GetUsageAggregationStatus")));
            }
        }

        [Fact]
        public async Task Invoices_ApprovedMarkedPaidOnceAndRenderedAsPdf()
        {
            var id = AddInvoice("sub-api-approve", "jack@billing.test");
            // The same .appPath setting as the invoice listing test, cleared in finally so later
            // tests see none.
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            try
            {
                using (var client = Client())
                {
                    // The invoice id is posted as a bare JSON number; it is approved first and
                    // then marked paid, and the stored statuses show both steps.
                    await Body(await client.PostAsJsonAsync("admin/Invoice/ApproveInvoice", id));
                    await Body(await client.PostAsJsonAsync("admin/Invoice/MarkInvoiceAsPaid", id));
                    using (var db = Db())
                    {
                        var invoice = db.BillingInvoices.Single(i => i.Id == id);
                        Assert.Equal(InvoiceProcessingStatusEnum.Validated, invoice.ProcessingStatus);
                        Assert.Equal(InvoicePaymentStatusEnum.Paid, invoice.PaymentStatus);
                    }
                    // Marking it paid a second time is refused with a non-success status and this
                    // message.
                    Assert.Contains("Selected Invoice has already been paid for.", await Body(await client.PostAsJsonAsync("admin/Invoice/MarkInvoiceAsPaid", id), false));

                    // The PDF carries the company logo named in the InvoicePdf settings (a 1x1 PNG here).
                    var logo = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "api-invoice-logo.png");
                    // Only the file's path goes into the InvoicePdf setting; the bytes are written
                    // to the temp folder first, so the path exists when the PDF is rendered.
                    System.IO.File.WriteAllBytes(logo, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg=="));
                    using (var db = Db())
                    {
                        // The setting is saved before the download, so the renderer finds the logo
                        // path.
                        db.AddOrUpdateAppSetting(new AppSettingInfo { Group = "InvoicePdf", Key = "CompanyLogoPath", Value = logo, LastUpdatedTime = DateTime.UtcNow });
                        db.SaveChanges();
                    }
                    // The body is the JSON of an InvoicePDF whose Data holds the file bytes; a PDF
                    // file begins with the four bytes %PDF.
                    var pdf = Newtonsoft.Json.JsonConvert.DeserializeObject<InvoicePDF>(await Body(await client.GetAsync("admin/Invoice/DownloadInvoice?invoiceId=" + id)));
                    Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(pdf.Data, 0, 4));
                }
            }
            finally { AppDomain.CurrentDomain.SetData(".appPath", null); }
        }

        [Fact]
        public async Task Payments_StripeStandInAnswersUnpaid_InvoiceMarkedFailed()
        {
            var id = AddInvoice("sub-api-stripe", "kim@billing.test");
            // The payment services scan the web app's bin/PaymentGateways for gateway plug-ins.
            Assert.True(PaymentsTests.AcmePlugIn.Value);
            using (var client = Client())
            {
                // The card payment is posted with a token, client IP and card id; the API answers
                // with a success status but a Paid flag of false, and the invoice is stored as
                // Failed.
                var stripe = await client.PostAsJsonAsync("subscriptions/sub-api-stripe/Payments/PayInvoiceViaStripe",
                    new StripePaymentInfoIn { InvoiceId = id, LoggedInUserId = "kim@billing.test", StripeTokenIn = new StripeTokenIn { Id = "tok_api", ClientIp = "127.0.0.1", StripeCard = new StripeCardIn { Id = "card_api" } } });
                Assert.Contains("\"Paid\":false", await Body(stripe));
                using (var db = Db()) Assert.Equal(InvoicePaymentStatusEnum.Failed, db.BillingInvoices.Single(i => i.Id == id).PaymentStatus);

                // The CyberSource form and its postback need the tenant's basic profile first.
                var form = await client.GetAsync("admin/Payments/GetTenantPaymentDefinition?userId=kim@billing.test&invoiceId=" + id + "&ipAddress=127.0.0.1");
                Assert.Contains("Basic Profile", await Body(form, false));
                // The postback carries only the reference number, with no decision or signature,
                // and is answered with IsSuccess false under a success status.
                var postback = await client.PostAsJsonAsync("admin/Payments/PostPayment", new TenantPaymentProfileCreatePostBack { UserId = "kim@billing.test", Params = new Dictionary<string, string> { { "req_reference_number", id.ToString() } } });
                Assert.Contains("\"IsSuccess\":false", await Body(postback));
            }
        }

        [Fact]
        public async Task Payments_WithoutTheInvoiceGenerationSetting_TheFormReachesTheBasicProfileCheck()
        {
            var id = AddInvoice("sub-api-nogen", "lou@billing.test");
            // The payment services scan the web app's bin/PaymentGateways for gateway plug-ins.
            Assert.True(PaymentsTests.AcmePlugIn.Value);
            using (var db = Db())
            {
                // Single throws if the setting is already gone, so this depends on every earlier
                // run's finally block having put it back.
                db.AppSettings.Remove(db.AppSettings.Single(s => s.Group == "InvoiceMonthlyDataGenerator" && s.Key == "InvoiceGeneration"));
                db.SaveChanges();
            }
            try
            {
                using (var client = Client())
                {
                    var form = await client.GetAsync("admin/Payments/GetTenantPaymentDefinition?userId=lou@billing.test&invoiceId=" + id + "&ipAddress=127.0.0.1");
                    // Even without the setting, the request gets as far as the basic profile check
                    // and fails there.
                    Assert.Contains("Basic Profile", await Body(form, false));
                }
            }
            finally
            {
                using (var db = Db())
                {
                    // The setting is restored with the value Subscription whatever the outcome,
                    // because every test shares this database.
                    db.AddOrUpdateAppSetting(new AppSettingInfo { Group = "InvoiceMonthlyDataGenerator", Key = "InvoiceGeneration", Value = "Subscription", LastUpdatedTime = DateTime.UtcNow });
                    db.SaveChanges();
                }
            }
        }

        [Fact]
        public async Task TenantUsage_OverviewAndHistoryFromTheMonthsBillingHistory()
        {
            // The first day of the current UTC month, so the history row covers this month.
            var month = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1);
            using (var db = Db())
            {
                // What the usage aggregator keeps for the month: the subscription's cost summary.
                var summary = new BillingSubscriptionUsageSummary { SubscriptionId = "sub-api-tenant", AccountAdminEmailId = "lee@billing.test", PlanName = "Tenant plan", ISOCurrencySymbol = "USD", TotalCost = 12.5m };
                // The history row holds the summary list for a one-month window starting at that
                // day.
                db.BillingHistory.Add(new BillingHistoryData { StartTime = month, EndTime = month.AddMonths(1), BillingHistory = new BillingUsageSummaryListOut { Subscriptions = new List<BillingSubscriptionUsageSummary> { summary } } });
                db.SaveChanges();
            }
            using (var client = Client())
            {
                var overview = await Body(await client.GetAsync("subscriptions/sub-api-tenant/UsageOverview/ListOverview?userId=lee@billing.test"));
                // The overview repeats the summary's 12.5 total cost.
                Assert.Contains("\"TotalCost\":12.5", overview);
                // Year and Month select the history row seeded above.
                var history = await Body(await client.GetAsync($"subscriptions/sub-api-tenant/UsageOverview/ListBillingHistory?userId=lee@billing.test&Year={month.Year}&Month={month.Month}"));
                Assert.Contains("sub-api-tenant", history);
            }
        }

        [Fact]
        public async Task RPDatabaseSettings_ReadBack_AndAChangeCheckedAgainstTheServer()
        {
            using (var client = Client())
            {
                // The API reads these settings from the key-value store, so DatabaseName is the
                // fixture's database.
                var settings = await (await client.GetAsync("admin/settings/GetRPDBSettings")).Content.ReadAsAsync<Dictionary<string, string>>();
                Assert.Equal(DbName, settings["DatabaseName"]);
                // New settings are checked by connecting to SQL Server first, which isn't here.
                var change = await client.PutAsJsonAsync("admin/settings/UpdateRPDBSettings", new RPSettings { { "DatabaseServer", "127.0.0.1" }, { "DatabaseName", "other" } });
                Assert.Contains("Settings provided is invalid", await Body(change, false));
            }
        }

        [Fact]
        public async Task Subscriptions_ListedFromTheDatabase_AndAnEmptyIdRefused()
        {
            using (var db = Db())
            {
                // A GUID-shaped id; the listing of all subscriptions must then include its admin.
                db.Add(new SubscriptionData { SubscriptionId = "7f0c1e2a-0000-4000-8000-000000000001", PlanName = "Api plan", AdminId = "erin@billing.test" });
                db.SaveChanges();
            }
            using (var client = Client())
            {
                Assert.Contains("erin@billing.test", await Body(await client.GetAsync("admin/subscriptions")));

                // An empty id gets 400 Bad Request with this message, while the well-formed id
                // below reaches the licence refusal instead.
                var empty = await client.PostAsJsonAsync("admin/subscriptions", new WapSubscription { SubscriptionId = "", AdminId = "erin@billing.test" });
                Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);
                Assert.Contains("The subscription id is empty.", await Body(empty, false));

                // A well-formed one is refused by the licence check: no licence is activated.
                var added = await client.PostAsJsonAsync("admin/subscriptions", new WapSubscription { SubscriptionId = Guid.NewGuid().ToString(), AdminId = "erin@billing.test" });
                Assert.Contains("No valid license for Core", await Body(added, false));
            }
        }

        [Fact]
        public async Task Subscriptions_UsageSummaryForTheWapPortal()
        {
            const string id = "7f0c1e2a-0000-4000-8000-000000000003";
            using (var db = Db())
            {
                var profileId = db.ListPricingProfileData().Single(p => p.ProfileName == "default").Id;
                // The subscription is tied to the default profile, whose currency the cost lines
                // are checked against.
                db.Add(new SubscriptionData { SubscriptionId = id, PlanName = "Summary plan", AdminId = "hal@billing.test", PricingProfileId = profileId });
                db.SaveChanges();
            }
            using (var client = Client())
            {
                var request = new HttpRequestMessage(HttpMethod.Get, "admin/subscriptions/" + id + "/usagesummary");
                // The principal id header carries the user id URL-encoded, with %40 in place of @.
                request.Headers.Add("x-ms-principal-id", "hal%40billing.test");
                request.Headers.Referrer = new Uri("http://127.0.0.1:30091/");
                var body = await Body(await client.SendAsync(request));
                // The three cost lines, in the currency of the subscription's pricing profile.
                Assert.Contains("\"DisplayName\":\"Total Cost (before Credits)\"", body);
                Assert.Contains("\"DisplayName\":\"Billable Cost\"", body);
                Assert.Contains("\"UnitDisplayName\":\"USD\"", body);
            }
        }

        [Fact]
        public async Task PricingProfiles_ListedWithTheirProviders()
        {
            using (var db = Db())
            {
                // A second profile beside default; the listing must contain both.
                db.Add(new PricingProfileData { ProfileName = "api-gold", ISOCurrencySymbol = "EUR", CurrencySymbol = "E", Region = "default" });
                db.SaveChanges();
            }
            using (var client = Client())
            {
                var body = await Body(await client.GetAsync("admin/PricingProfile/ListPricingProfile"));
                Assert.Contains("api-gold", body);
                Assert.Contains("\"default\"", body);
            }
        }

        [Fact]
        public async Task Invoices_ListedForTheAdmin()
        {
            var end = new DateTime(2026, 11, 1);
            using (var db = Db())
            {
                db.Add(new SubscriptionData { SubscriptionId = "sub-api-inv", PlanName = "Invoice plan", AdminId = "frank@billing.test" });
                // An invoice of 4 units at 0.75, an amount of 3, for this test's own subscription.
                db.AddInvoiceLineItems(new BillingInvoiceData
                {
                    SubscriptionId = "sub-api-inv", AccountUserId = "frank@billing.test", InvoiceStartTime = end.AddMonths(-1), InvoiceEndTime = end,
                    InvoiceCreatedTime = end, ISOCurrencySymbol = "USD", CurrencySymbol = "$",
                    LineItems = new List<BillingInvoiceLineItemData> { new BillingInvoiceLineItemData { Description = "CPU hours", Quantity = 4, UnitPrice = 0.75m, Amount = 3m } }
                });
                db.SaveChanges();
            }
            // The invoices controller keeps its tool and data folders under the app's folder, which a web host names.
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            try
            {
                using (var client = Client())
                {
                    // The listing is requested with isSendAllInvoices=true and must contain this
                    // test's subscription and user.
                    var body = await Body(await client.GetAsync("admin/Invoice/GetInvoices?isSendAllInvoices=true"));
                    Assert.Contains("sub-api-inv", body);
                    Assert.Contains("frank@billing.test", body);
                }
            }
            finally { AppDomain.CurrentDomain.SetData(".appPath", null); }
        }

        [Fact]
        public async Task AlertRules_AddRefusedWithoutLicence_StoredRulesListed()
        {
            // The low-credit rule's parameters bound the credit between 0 and 10; the same object
            // is stored directly first and posted to the API later.
            var rule = new NotificationRuleIn
            {
                DisplayName = "Api low credit", Applicability = "AllSubscriptions", NotificationEmails = "ops@billing.test", IsEnabled = true,
                RuleParams = new Dictionary<string, string> { { LowCreditValueAlertRuleProvider.Condition_LessThan, "10" }, { LowCreditValueAlertRuleProvider.Condition_GreaterThan, "0" } }
            };
            using (var db = Db())
            {
                // Stored through the mapper and the context, the rule bypasses the API's licence
                // check, so ListRules has a rule to return.
                db.AlertRules.Add(new AlertRuleData(LowCreditValueRuleMapper.MapToAlertRule(rule)));
                db.SaveChanges();
            }
            using (var client = Client())
            {
                var rules = await Body(await client.GetAsync("admin/Notifications/ListRules"));
                Assert.Contains("Api low credit", rules);
                Assert.Contains("ops@billing.test", rules);

                // The second rule differs in name and names its rule provider; posting it is
                // refused by the licence check.
                rule.DisplayName = "Second";
                rule.RuleProviderId = LowCreditValueAlertRuleProvider.RuleProviderId;
                var add = await client.PostAsJsonAsync("admin/Notifications/AddRule", rule);
                Assert.Contains("No valid license for Core", await Body(add, false));
            }
        }

        [Fact]
        public async Task Credits_AddedThenCurrentBalance()
        {
            using (var client = Client())
            {
                // Credits add up: 40 and then 2.5 give a balance of 42.5. The second add's
                // response is not checked.
                var add = await client.PostAsJsonAsync("api/credits/azurepack/AddUserCredits", new UserCreditsInfo { UserId = "gina@billing.test", CreditBalance = 40m });
                Assert.Contains("\"IsSuccess\":true", await Body(add));
                await client.PostAsJsonAsync("api/credits/azurepack/AddUserCredits", new UserCreditsInfo { UserId = "gina@billing.test", CreditBalance = 2.5m });

                var balance = await client.GetAsync("api/credits/azurepack/CurrentBalance?userId=gina@billing.test");
                Assert.Contains("\"Result\":42.5", await Body(balance));
            }
        }

        [Fact]
        public async Task Agents_StatusReported_ThenListedWithTheServersTime()
        {
            using (var client = Client())
            {
                // The agent reports Starting, and GetAgents returns it with that status and an
                // update time.
                await Body(await client.PostAsJsonAsync("admin/Agent/UpdateAgentStatus", new AgentInfo { ComputerName = "agent-host-api", AgentType = "BillingAgent", Status = AgentStatusEnum.Starting }));
                var agents = await (await client.GetAsync("admin/Agent/GetAgents")).Content.ReadAsAsync<List<AgentInfo>>();
                var agent = agents.Single(a => a.ComputerName == "agent-host-api");
                Assert.Equal(AgentStatusEnum.Starting, agent.Status);
                // The update time must be within ten minutes of the current UTC time.
                Assert.True(DateTime.UtcNow - agent.LastUpdatedTime < TimeSpan.FromMinutes(10));
            }
        }
        [Fact]
        public async Task Reports_DashboardAndTheProvidersOfTheMeteredPrices()
        {
            using (var db = Db())
            {
                var profileId = db.ListPricingProfileData().Single(p => p.ProfileName == "default").Id;
                // A price row with collection enabled gives the reports a provider and a service
                // type to list.
                db.MeteredResourcePricing.Add(new MeteredResourcePricingData { PricingProfileId = profileId, ProviderName = "rptprov", ServiceType = "rptsvc", MeteredResourceName = "rptdisk", MeteredResourceDisplayName = "Report disk", Region = "default", IsCollectionEnabled = true });
                db.SaveChanges();
            }
            using (var client = Client())
            {
                Assert.Contains("rptprov", await Body(await client.GetAsync("admin/Reports/GetProviderNameList")));
                Assert.Contains("rptsvc", await Body(await client.GetAsync("admin/Reports/GetServiceTypeList?providerName=rptprov")));
                Assert.Contains("\"ActiveSubscriptionsCount\"", await Body(await client.GetAsync("admin/Reports/GetDashboardData")));
            }
        }

        [Fact]
        public async Task UserProfiles_CreatedByTheTenantListedForTheAdmin_AndTheEnabledFeatures()
        {
            long countryId;
            using (var db = Db())
            {
                // Saving assigns the country's id, which is then read from the added entity.
                var country = db.Countries.Add(new CountryData { Code = "NO", Name = "Norway" });
                db.SaveChanges();
                countryId = country.Id;
            }
            using (var client = Client())
            {
                var profile = new TenantBasicProfileIn { BillingFirstName = "Mia", BillingLastName = "Stone", BillingEmailAddress = "mia@billing.test", BillingAddress1 = "Kai 1",
                    BillingCity = "Oslo", BillingState = "Oslo", BillingPostalCode = "0150", BillingPhoneNumber = "4722000000", BillingFaxNumber = "4722000001", BillingCountryId = countryId, CurrencyCode = "USD" };
                // The tenant creates the profile under a subscription route; it is then read back
                // by the tenant and found in the admin's list of basic profiles.
                await Body(await client.PostAsJsonAsync("subscriptions/sub-api-profile/UserProfile/CreateUserProfile?userId=mia@billing.test", profile));
                Assert.Contains("Oslo", await Body(await client.GetAsync("subscriptions/sub-api-profile/UserProfile/GetTenantProfileByUserId?userId=mia@billing.test")));
                Assert.Contains("mia@billing.test", await Body(await client.GetAsync("admin/UserProfile/GetTenantBasicProfiles")));

                // The tenant's enabled-features answer must mention Settings.
                var features = await Body(await client.GetAsync("subscriptions/sub-api-profile/Main/GetEnabledFeatures?userId=mia@billing.test"));
                Assert.Contains("Settings", features);
            }
        }

        [Fact]
        public async Task UserProfiles_OfAUserIdWithAPlusSign_CreatedThroughTheTenantClient()
        {
            long countryId;
            using (var db = Db())
            {
                var country = db.Countries.Add(new CountryData { Code = "SE", Name = "Sweden" });
                db.SaveChanges();
                countryId = country.Id;
            }
            // The tenant client sends <subscription>/services/<name>/…, and TenantForwarder turns
            // that into the API's subscriptions/<subscription>/… routes.
            var tenant = new SelbeLixBillingTenantClient(new Uri("http://localhost/"), new TenantForwarder(ServerOf()));
            var profile = new TenantBasicProfileIn { BillingFirstName = "Nils", BillingLastName = "Berg", BillingEmailAddress = "nils+billing@billing.test", BillingAddress1 = "Gata 1",
                BillingCity = "Malmo", BillingState = "Skane", BillingPostalCode = "21120", BillingPhoneNumber = "4640000000", BillingFaxNumber = "4640000001", BillingCountryId = countryId, CurrencyCode = "USD" };
            // The user id contains a plus sign, which in a query string could decode as a space;
            // reading back through the client and straight from the database checks that it stayed
            // a plus.
            await tenant.CreateUserProfile("sub-api-plus", "nils+billing@billing.test", profile);
            Assert.Equal("Malmo", (await tenant.GetTenantProfile("sub-api-plus", "nils+billing@billing.test")).BasicProfile.BillingCity);
            using (var db = Db()) Assert.Equal("Malmo", db.GetTenantProfileByUserId("nils+billing@billing.test").BillingCity);
        }

        [Fact]
        public async Task PricingCatalog_MeteredPricesOfAProfile()
        {
            int profileId;
            using (var db = Db())
            {
                // The WAP admin sign-in the catalogue's service starts with (on the WAP stand-in).
                foreach (var setting in new Dictionary<string, string> { { "WindowsAuthSiteEndPoint", "http://127.0.0.1:30072/" }, { "WAPAdminEndpointUrl", "http://127.0.0.1:30004/" },
                    { "WAPAdminUserName", "admin" }, { "WAPAdminUserPassword", "admin" } })
                    db.AddOrUpdateAppSetting(new AppSettingInfo { Group = "Core", Key = setting.Key, Value = setting.Value, LastUpdatedTime = DateTime.UtcNow });
                // The profile is saved first so that its id can be read and set on the price row.
                db.Add(new PricingProfileData { ProfileName = "api-catalog", ISOCurrencySymbol = "USD", CurrencySymbol = "$", Region = "default" });
                db.SaveChanges();
                profileId = db.ListPricingProfileData().Single(p => p.ProfileName == "api-catalog").Id;
                db.MeteredResourcePricing.Add(new MeteredResourcePricingData { PricingProfileId = profileId, ProviderName = "catprov", ServiceType = "vm", MeteredResourceName = "ram", MeteredResourceDisplayName = "Catalogue RAM", MonthlyUnitPrice = 3.25m, Region = "default", IsCollectionEnabled = true });
                db.SaveChanges();
            }
            using (var client = Client())
            {
                // The catalogue is read under a tenant route, with the profile's id in the query
                // string.
                var body = await Body(await client.GetAsync("subscriptions/sub-api-catalog/PricingCatalog/ListMeteredPricingData?profileId=" + profileId));
                Assert.Contains("Catalogue RAM", body);
                Assert.Contains("3.25", body);
            }
        }

        [Fact]
        public async Task SettingsGroups_ListedSavedAndReadBack()
        {
            using (var client = Client())
            {
                var groups = await Body(await client.GetAsync("admin/settings/GetSettingGroups"));
                Assert.Contains("MiscSettings", groups);
                // The entity comes back as a JSON string that holds JSON, so it is decoded to a
                // string first and then parsed.
                var entity = Newtonsoft.Json.Linq.JObject.Parse(Newtonsoft.Json.JsonConvert.DeserializeObject<string>(await Body(await client.GetAsync("admin/settings/GetSettingGroupEntity?groupName=MiscSettings"))));
                // One flag is changed, and the whole entity is saved back as JSON text.
                entity["IsSyncingAzsSubscriptionsEnabled"] = true;
                await Body(await client.PutAsJsonAsync("admin/settings/SaveSettingsGroup", new SettingsGroupIn { GroupName = "MiscSettings", EntityJson = entity.ToString() }));
                // The read-back body is still the encoded string, so the property appears with
                // escaped quotes.
                Assert.Contains("\\\"IsSyncingAzsSubscriptionsEnabled\\\":true", await Body(await client.GetAsync("admin/settings/GetSettingGroupEntity?groupName=MiscSettings")));
            }
        }

        [Fact]
        public async Task Licence_ActivationAndTrialRefused_FeaturesStayUnlicensed()
        {
            using (new LicensingServer.LicensingServerStandIn("http://127.0.0.1:18691/"))
            using (var client = Client())
            {
                // The online activation posts to the LMPUrl app setting: the stand-in's, in the request's web configuration of this process.
                var appSettings = System.Configuration.ConfigurationManager.AppSettings;
                // The app settings collection is read-only; setting its non-public IsReadOnly
                // property to false through reflection allows the assignment that follows.
                typeof(System.Collections.Specialized.NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(appSettings, false);
                appSettings["LMPUrl"] = "http://127.0.0.1:18691/api/Activation/Activate";
                var activation = await client.PostAsJsonAsync("admin/License/ActivateOnline", new SelbeLix.WAP.VConnect.ApiClient.DataContracts.License.ActivationInfoIn { LicenseKey = "KEY-API-1", EmailId = "owner@billing.test" });
                // The activation fails, and its message carries the licensing server's refusal
                // text.
                Assert.Contains("Activation Error: " + LicensingServer.LicensingServerStandIn.Refusal, await Body(activation, false));
                var trial = await client.PostAsJsonAsync("admin/License/RequestTrialLicense?userName=owner@billing.test", new SelbeLix.WAP.Billing.Common.License.TrialLicenseRequestIn { CompanyName = "Billing Test", EmailId = "owner@billing.test", FirstName = "Owen" });
                // The trial request is only asserted to fail; its body is not examined.
                await Body(trial, false);
                // The feature list can still be read afterwards.
                Assert.Contains("\"EnabledFeatures\"", await Body(await client.GetAsync("admin/License/GetEnabledFeatures")));
            }
        }

        [Fact]
        public async Task AgentCommands_QueuedCommandFetchedThenItsResultRecorded()
        {
            long id;
            using (var db = Db())
            {
                // The command is queued directly in the database for the agent's computer name;
                // its id is kept to post the result and to check the stored status.
                var command = db.AddAgentCommand(new AgentCommandInfo { Name = "RunAggregator", AgentComputerName = "agent-host-cmd", ParametersJson = "{}" });
                db.SaveChanges();
                id = command.Id;
            }
            using (var client = Client())
            {
                var commands = await (await client.GetAsync("admin/Agent/GetCommands?computerName=agent-host-cmd")).Content.ReadAsAsync<List<AgentCommandInfo>>();
                Assert.Equal("RunAggregator", commands.Single().Name);
                await Body(await client.PostAsJsonAsync("admin/Agent/UpdateCommandResult", new AgentCommandResultInfo { ComputerName = "agent-host-cmd", CommandId = id, IsSucess = true, Result = "done" }));
                // Once its result is recorded the command is no longer returned, so the list is
                // empty.
                Assert.Equal("[]", await Body(await client.GetAsync("admin/Agent/GetCommands?computerName=agent-host-cmd")));
            }
            // The successful result leaves the command with status Succeeded.
            using (var db = Db()) Assert.Equal(CommandStatusEnum.Succeeded, db.AgentCommands.Single(c => c.Id == id).Status);
        }

        [Fact]
        public async Task Csp_CustomerCreatedListedOffersAndAnOrder()
        {
            const string appId = "app-api-csp";
            using (var db = Db())
            {
                // The Csp group settings name the application id under which the offer below is
                // registered.
                foreach (var setting in new Dictionary<string, string> { { "AuthenticationAuthorityEndpoint", "http://127.0.0.1:30090/" }, { "AuthenticationApplicationId", appId },
                    { "ApplicationSecret", "secret" }, { "Domain", "partner.billing.test" }, { "DefaultAuthenticationType", "App" }, { "Market", "US" } })
                    db.AddOrUpdateAppSetting(new AppSettingInfo { Group = "Csp", Key = setting.Key, Value = setting.Value, LastUpdatedTime = DateTime.UtcNow });
                db.Add(new SubscriptionData { SubscriptionId = "sub-api-csp", PlanName = "Csp plan", AdminId = "nia@billing.test" });
                db.SaveChanges();
            }
            // The offer is registered for the US market, which matches the Market setting, so the
            // offer listing finds it.
            Microsoft.Store.PartnerCenter.PartnerAccount.For(appId).AddOffer("US", new Microsoft.Store.PartnerCenter.Models.Offers.Offer
            {
                Id = "offer-api-1", Name = "Office Api", Country = "US", IsAvailableForPurchase = true, MinimumQuantity = 1, MaximumQuantity = 10,
                Uri = new Uri("http://127.0.0.1/offers/offer-api-1"), Category = new Microsoft.Store.PartnerCenter.Models.Offers.OfferCategory { Id = "cat", Name = "Office" },
                Product = new Microsoft.Store.PartnerCenter.Models.Offers.Product { Id = "prod", Name = "Office" },
                Links = new Microsoft.Store.PartnerCenter.Models.Offers.OfferLinks { LearnMore = new Microsoft.Store.PartnerCenter.Models.Link(new Uri("http://127.0.0.1/learn/offer-api-1")) }
            });
            using (var client = Client())
            {
                var customer = new SelbeLix.Csp.Common.Models.CspCustomerIn { SubscriptionId = "sub-api-csp", WapUserId = "nia@billing.test", CompanyName = "Nia Ltd", Domain = "nialtd", FirstName = "Nia", LastName = "Berg", Email = "nia@billing.test", City = "Bergen", Country = "NO" };
                // Creating the customer stores a profile whose CustomerId is read from the
                // database later and used as the order's reference.
                await Body(await client.PostAsJsonAsync("admin/AdminCsp/CreateCspCustomer", customer));
                var customers = await Body(await client.GetAsync("admin/AdminCsp/GetCustomers"));
                Assert.Contains("Nia Ltd", customers);
                Assert.Contains("Office Api", await Body(await client.GetAsync("admin/AdminCsp/ListCspOffers")));

                string customerId;
                using (var db = Db()) customerId = db.CustomerProfile.Single(c => c.SubscriptionId == "sub-api-csp").CustomerId;
                // One line of 3 units of the registered offer; its friendly name must appear in
                // the created subscription and in the customer's subscription list.
                var order = new SelbeLix.Csp.Common.Models.CspOrderIn { WapUserId = "nia@billing.test", ReferenceCustomerId = customerId,
                    LineItems = { new SelbeLix.Csp.Common.Models.CspOrderLineItemIn { LineItemNumber = 0, OfferId = "offer-api-1", FriendlyName = "Office for Nia", Quantity = 3 } } };
                Assert.Contains("Office for Nia", await Body(await client.PostAsJsonAsync("subscriptions/sub-api-csp/TenantCsp/CreateCspSubscription", order)));
                Assert.Contains("Office for Nia", await Body(await client.GetAsync("subscriptions/sub-api-csp/TenantCsp/GetCspCustomerSubscriptions?customerTenantId=" + customerId)));
            }
        }

        [Fact]
        public async Task AccountProvisioning_WhmcsAccountCreatesTheWapUserAndSubscription()
        {
            // The cloud user exists already (creating one goes through the WAP auth site's membership store).
            var wap = InitWap();
            // The plan carries a quota for the billing service, and the user exists in WAP before
            // the account request is sent.
            await wap.CreatePlanAsync(new Plan { DisplayName = "Provisioned plan", ServiceQuotas = { new ServiceQuota { ServiceName = SelbeLixBillingAdminClient.RegisteredServiceName } } });
            await wap.CreateUserAsync(new User { Name = "olga@billing.test", Email = "olga@billing.test" });
            using (var client = Client())
            {
                // AdditionalInfoJson holds the provider's ids and the IsJustAssociate flag, all as
                // strings.
                var account = new NewAccountDetails { EmailId = "olga@billing.test", ProviderName = "WHMCS", PlanName = "Provisioned plan",
                    AdditionalInfoJson = "{\"UserId\":\"7\",\"ProductId\":\"3\",\"ProductInstanceId\":\"31\",\"IsJustAssociate\":\"false\"}" };
                var body = await Body(await client.PostAsJsonAsync("api/accounts/azurepack/createaccount", account));
                // The body is the failure message, so a false IsSuccess shows the reason.
                Assert.True(body.Contains("\"IsSuccess\":true"), body);
                Assert.Contains("\"SubscriptionId\":\"", body);
            }
        }

        [Fact]
        public async Task AccountProvisioning_NewCloudUser_MembershipUserWapUserAndSubscription()
        {
            var wap = InitWap();
            await wap.CreatePlanAsync(new Plan { DisplayName = "Accounts plan", ServiceQuotas = { new ServiceQuota { ServiceName = SelbeLixBillingAdminClient.RegisteredServiceName } } });
            // The web host points |DataDirectory| at the app's App_Data, where Mono's default membership provider keeps
            // aspnetdb.sqlite; here a fresh one is made from the schema the app ships.
            var store = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "selbelix-billingaccounts-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(store);
            // The schema script is found by walking five levels up from the test binaries into the
            // API project's App_Data.
            var schema = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "programs", "SelbeLix.WAP.Billing.Api", "App_Data", "aspnetdb.sql");
            using (var conn = System.Data.Common.DbProviderFactories.GetFactory("Mono.Data.Sqlite").CreateConnection())
            {
                conn.ConnectionString = "Data Source=" + System.IO.Path.Combine(store, "aspnetdb.sqlite");
                conn.Open();
                // The whole schema script runs as a single command.
                using (var cmd = conn.CreateCommand()) { cmd.CommandText = System.IO.File.ReadAllText(schema); cmd.ExecuteNonQuery(); }
            }
            // Cleared again in finally, before the folder it points at is deleted.
            AppDomain.CurrentDomain.SetData("DataDirectory", store);
            try
            {
                using (var client = Client())
                {
                    var account = new NewAccountDetails { EmailId = "rita@billing.test", ProviderName = "WHMCS", PlanName = "Accounts plan",
                        AdditionalInfoJson = "{\"UserId\":\"8\",\"ProductId\":\"3\",\"ProductInstanceId\":\"41\",\"IsJustAssociate\":\"false\"}" };
                    var body = await Body(await client.PostAsJsonAsync("api/accounts/azurepack/createaccount", account));
                    Assert.True(body.Contains("\"IsSuccess\":true"), body);
                    Assert.Contains("\"SubscriptionId\":\"", body);
                }
                // The new cloud user: in the membership store and in WAP, with the plan's subscription.
                Assert.Equal("rita@billing.test", System.Web.Security.Membership.GetUser("rita@billing.test").Email);
                Assert.NotNull(await wap.GetUserAsync("rita@billing.test"));
            }
            finally
            {
                AppDomain.CurrentDomain.SetData("DataDirectory", null);
                System.IO.Directory.Delete(store, true);
            }
        }

        // The CyberSource payment form of an invoice, and the gateway's postback for it, through the billing API served as the
        // README says (.ci/serve-billing-api: fastcgi-mono-server4 behind nginx, where the form's Razor template renders), on its
        // own database (DefaultConnection in its Web.config).
        private const string SecretKey = "cybersource-secret-key";
        /// <summary>
        /// Base address of the separately served API; ServeBillingApi is started on the same port.
        /// </summary>
        private const string ServedApi = "http://127.0.0.1:18621/";
        /// <summary>
        /// The served API's own database, which the tests reach directly to seed rows and check
        /// results.
        /// </summary>
        private const string ServedDb = "Data Source=127.0.0.1;Initial Catalog=SelbeLixBilling;User ID=selbelix;Password=selbelix";

        // The signature CyberSource computes: HMAC-SHA256 under the secret key of "name=value" of each signed field, Base64.
        private static string Sign(IDictionary<string, string> fields)
        {
            // The named fields are joined in the listed order: signed_field_names a,b with a=1 and
            // b=2 gives the text a=1,b=2. A listed name that is missing from the fields throws
            // KeyNotFoundException.
            var data = string.Join(",", fields["signed_field_names"].Split(',').Select(name => name + "=" + fields[name]));
            // The UTF-8 bytes of SecretKey are the HMAC key, and the hash is returned as Base64.
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(SecretKey)))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(data)));
        }

        // What the browser posts to the gateway: the inputs of the form that the API rendered into its wizard's one step.
        private static Dictionary<string, string> Fields(string wizardJson) =>
            System.Text.RegularExpressions.Regex.Matches((string)Newtonsoft.Json.Linq.JObject.Parse(wizardJson)["Steps"][0]["HtmlTemplate"], "<input [^>]*name=\"([^\"]*)\" value=\"([^\"]*)\"")
                .Cast<System.Text.RegularExpressions.Match>().ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));

        // What the gateway posts back after the form: the request's fields echoed as req_*, its own answer, all signed.
        private static Dictionary<string, string> Postback(Dictionary<string, string> form, Dictionary<string, string> answer)
        {
            // The form's fields, except its own signature and field list, come back with a req_
            // prefix; the answer's values then overwrite or add keys.
            var reply = form.Where(f => f.Key != "signature" && f.Key != "signed_field_names").ToDictionary(f => "req_" + f.Key, f => f.Value);
            foreach (var value in answer) reply[value.Key] = value.Value;
            // signed_field_names lists every key and itself, so the signature covers all of them;
            // the signature, computed last, is the only field it does not cover.
            reply["signed_field_names"] = string.Join(",", reply.Keys.Concat(new[] { "signed_field_names" }));
            reply["signature"] = Sign(reply);
            return reply;
        }

        /// <summary>
        /// A successful gateway answer for a token; the date uses a fixed pattern with quoted
        /// separators, so the culture cannot change it.
        /// </summary>
        private static Dictionary<string, string> Accepted(string token) => new Dictionary<string, string>
        {
            { "decision", "ACCEPT" }, { "reason_code", "100" }, { "message", "Request was processed successfully." }, { "transaction_id", "5000000000000000000001" },
            { "request_token", "token-" + token }, { "payment_token", token }, { "signed_date_time", DateTime.UtcNow.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'") },
            { "req_card_number", "xxxxxxxxxxxx1111" }, { "req_card_type", "001" }, { "req_card_expiry_date", "12-2030" }, { "req_payment_method", "card" }
        };

        // The admin's CyberSource connection, stored through AdminPaymentGatewayConnectionService with its keys protected as the served API protects and
        // reads them: with the machine key of its Web.config. The test runner's app domain has none (there Mono reads no machineKey
        // from a config, and makes new keys per process), so this runs in an app domain given that key.
        private static void StoreCyberSourceConnection()
        {
            // The machineKey element of the served API's Web.config, five levels up from the test
            // binaries; Single throws unless there is exactly one.
            var key = System.Xml.Linq.XDocument.Load(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..",
                "programs", "SelbeLix.WAP.Billing.Api", "Web.config")).Descendants("machineKey").Single();
            // The keys are written onto this app domain's machineKey section, so protection done
            // in this domain uses the served API's keys.
            var section = (System.Web.Configuration.MachineKeySection)System.Web.Configuration.WebConfigurationManager.GetWebApplicationSection("system.web/machineKey");
            section.Validation = (System.Web.Configuration.MachineKeyValidation)Enum.Parse(typeof(System.Web.Configuration.MachineKeyValidation), (string)key.Attribute("validation"));
            section.Decryption = (string)key.Attribute("decryption");
            section.ValidationKey = (string)key.Attribute("validationKey");
            section.DecryptionKey = (string)key.Attribute("decryptionKey");
            // EF on the PostgreSQL replacement, as the tests set it (BillingTestDatabase).
            System.Data.Entity.DbConfiguration.SetConfiguration(new EntityFramework.PostgreSQL.PgDbConfiguration());
            // The repository factory points at the served API's database.
            var factory = new CABillingRepoFactory(PersistenceFactoryForBillingAgent.GetDatabaseSettingFromConnectionString(ServedDb));
            // The connection is keyed by the gateway connection type's full name, and its values
            // include the access key and SecretKey that Sign uses here.
            new AdminPaymentGatewayConnectionService(factory).CreatePaymentGatewayConnection(typeof(CyberSourcePaymentGatewayConnection).FullName, new Dictionary<string, string>
            {
                { "Name", "CyberSource" }, { "PaymentGatewayImplTypeName", typeof(CyberSourcePaymentGatewayConnection).FullName },
                { "PaymentGatewayAssemblyPath", typeof(CyberSourcePaymentGatewayConnection).Assembly.Location }, { "CreatedBy", "admin" }, { "LastUpdatedBy", "admin" },
                { "OrganizationId", "org-selbelix" }, { "MerchantId", "merchant-selbelix" }, { "MerchantProfileId", "PROFILE-1" },
                { "AccessKey", "cybersource-access-key" }, { "SecurityKey", SecretKey }, { "OneClickPayEndpointUrl", "http://127.0.0.1/pay" },
                { "CreateProfileEndpointUrl", "http://127.0.0.1/token/create" }, { "UpdateProfileEndpointUrl", "http://127.0.0.1/token/update" }
            });
        }

        // Given the admin's CyberSource connection, a tenant (new on each run: the database is shared with the README's API) with
        // a basic profile and an invoice, and (through the gateway's accepted profile postback) a payment profile: the tenant's
        // payment form is signed with the stored secret for the invoice's amount, and the gateway's postback settles the invoice.
        [Fact]
        public async Task ServedPaymentForm_SignedWithTheStoredSecret_AndItsPostbackSettlesTheInvoice()
        {
            // Starts the served API; the finally block calls the same helper with stop and the
            // same ports and folder.
            PaymentsTests.ServeBillingApi("", 18621, 19621, "/tmp/selbelix-billing-api-cybersource");
            try
            {
                using (var client = new HttpClient { BaseAddress = new Uri(ServedApi), Timeout = TimeSpan.FromMinutes(5) })
                {
                    // The database is upgraded first, so the served API's schema is current before
                    // rows are seeded.
                    Assert.Contains("\"IsSuccess\":true", await Body(await client.GetAsync("admin/settings/UpgradeRPDB")));
                    // A new user on each run, since the served database keeps its data between
                    // runs.
                    var userId = "pay-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@cybersource.test";
                    long countryId, invoiceId;
                    using (var db = new BillingDbContext(ServedDb))
                    {
                        // The connection is stored only when none named CyberSource exists; a new
                        // app domain with the same setup receives the machine key and is unloaded
                        // in finally.
                        if (!db.PaymentGatewayConnections.Any(c => c.Name == "CyberSource"))
                        {
                            var domain = AppDomain.CreateDomain("served-api-machine-key", null, AppDomain.CurrentDomain.SetupInformation);
                            try { domain.DoCallBack(StoreCyberSourceConnection); } finally { AppDomain.Unload(domain); }
                        }
                        // The country of the billing address.
                        if (!db.Countries.Any(c => c.Code == "US")) { db.AddCountry(new CountryData { Code = "US", Name = "United States" }); db.SaveChanges(); }
                        // The country's id for the billing address; the country is added once if
                        // missing.
                        countryId = db.Countries.First(c => c.Code == "US").Id;
                        var invoice = new BillingInvoiceData
                        {
                            SubscriptionId = "sub-" + userId, AccountUserId = userId, InvoiceStartTime = new DateTime(2026, 9, 1), InvoiceEndTime = new DateTime(2026, 10, 1),
                            InvoiceCreatedTime = new DateTime(2026, 10, 1), ISOCurrencySymbol = "USD", CurrencySymbol = "$",
                            LineItems = new List<BillingInvoiceLineItemData> { new BillingInvoiceLineItemData { Description = "Disk GB", Quantity = 10, UnitPrice = 0.5m, Amount = 5m } }
                        };
                        db.AddInvoiceLineItems(invoice);
                        db.SaveChanges();
                        // The invoice is found by the new user, whom no other invoice has.
                        invoiceId = db.BillingInvoices.Single(i => i.AccountUserId == userId).Id;
                    }

                    var tenant = "subscriptions/sub-" + userId + "/";
                    // The gateway's token for the profile, new on each run (the database is the served API's own).
                    var paymentToken = "70" + DateTime.UtcNow.Ticks;
                    await Body(await client.PostAsJsonAsync(tenant + "UserProfile/CreateUserProfile?userId=" + userId, new TenantBasicProfileIn
                    {
                        BillingFirstName = "Robin", BillingLastName = "Payer", BillingAddress1 = "1 Main St", BillingCity = "Springfield", BillingState = "IL",
                        BillingPostalCode = "62701", BillingCountryId = countryId, BillingPhoneNumber = "5550100", BillingFaxNumber = "5550101", BillingEmailAddress = userId, CurrencyCode = "USD"
                    }));
                    // The profile form comes from its definition's wizard, and the accepted
                    // postback built from it creates the tenant's payment profile with the token.
                    var profileDefinition = await Body(await client.GetAsync(tenant + "Payments/GetPaymentProfileCreateDefinition?userId=" + userId + "&ipAddress=127.0.0.1"));
                    var profileForm = Fields(Newtonsoft.Json.JsonConvert.DeserializeObject<TenantPaymentProfileCreateDefn>(profileDefinition).WizardJson);
                    var created = await Body(await client.PostAsJsonAsync(tenant + "Payments/OnCreateTenantPaymentProfile",
                        new TenantPaymentProfileCreatePostBack { UserId = userId, Params = Postback(profileForm, Accepted(paymentToken)) }));
                    Assert.True(created.Contains("\"IsSuccess\":true"), created);

                    var definition = await Body(await client.GetAsync(tenant + "Payments/GetTenantPaymentDefinition?userId=" + userId + "&invoiceId=" + invoiceId + "&ipAddress=127.0.0.1"));
                    var form = Fields(Newtonsoft.Json.JsonConvert.DeserializeObject<TenantPaymentCreateDefn>(definition).WizardJson);
                    Assert.Equal("sale", form["transaction_type"]);
                    Assert.Equal(invoiceId.ToString(), form["reference_number"]);
                    // The amount is 10 times 0.5, that is 5, compared after invariant parsing and
                    // formatting with 0.##, so 5.00 and 5 compare equal.
                    Assert.Equal("5", decimal.Parse(form["amount"], System.Globalization.CultureInfo.InvariantCulture).ToString("0.##"));
                    Assert.Equal("USD", form["currency"]);
                    Assert.Equal(paymentToken, form["payment_token"]);
                    Assert.Equal("cybersource-access-key", form["access_key"]);
                    // The form's signature, recomputed with SecretKey over its signed fields, must
                    // match, which shows the stored secret was used.
                    Assert.Equal(Sign(form), form["signature"]);

                    var answer = Accepted(form["payment_token"]);
                    // The authorised amount equals the form's amount.
                    answer["auth_amount"] = form["amount"];
                    var paid = await Body(await client.PostAsJsonAsync(tenant + "Payments/PostPayment", new TenantPaymentProfileCreatePostBack { UserId = userId, Params = Postback(form, answer) }));
                    Assert.True(paid.Contains("\"IsSuccess\":true"), paid);
                    // The settled payment status is read straight from the served database.
                    using (var db = new BillingDbContext(ServedDb)) Assert.Equal(InvoicePaymentStatusEnum.Settled, db.BillingInvoices.Single(i => i.Id == invoiceId).PaymentStatus);
                }
            }
            finally { PaymentsTests.ServeBillingApi("stop", 18621, 19621, "/tmp/selbelix-billing-api-cybersource"); }
        }

        // WAP's add-on deletion hook on the billing API served as the README says, where WAP's plans, add-ons and subscriptions
        // come from the WAP stand-in's store file (WAP_STANDIN_STORE) and WAP's admin API settings are the ones the admin saves.
        [Fact]
        public async Task ServedWapHooks_AddOnDeletionRefusedByItsBillingQuotaInWap()
        {
            // The store file holds WAP's add-ons and a subscription that has both of them; the
            // served API is started with its path.
            var store = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "selbelix-billing-api-wap-store.json");
            var blocking = new ServiceQuota { ServiceName = SelbeLixBillingAdminClient.RegisteredServiceName, Settings = { new ServiceQuotaSetting { Key = "IsAllowedToDeleteAddOn", Value = "false" } } };
            System.IO.File.WriteAllText(store, Newtonsoft.Json.JsonConvert.SerializeObject(new
            {
                AddOns = new Dictionary<string, PlanAddOn>
                {
                    { "addon-blocked", new PlanAddOn { Id = "addon-blocked", DisplayName = "Blocked add-on", ServiceQuotas = { blocking } } },
                    { "addon-legacy", new PlanAddOn { Id = "addon-legacy", DisplayName = "Legacy add-on", ServiceQuotas = { new ServiceQuota { ServiceName = "systemcenter" } } } }
                },
                Subscriptions = new Dictionary<string, AdminSubscription> { { "sub-served-wap", new AdminSubscription { SubscriptionID = "sub-served-wap",
                    AddOnReferences = { new PlanAddOnReference { AddOnId = "addon-blocked" }, new PlanAddOnReference { AddOnId = "addon-legacy" } } } } }
            }));
            PaymentsTests.ServeBillingApi("", 18721, 18722, "/tmp/selbelix-billing-api-wap", store);
            try
            {
                using (var client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:18721/"), Timeout = TimeSpan.FromMinutes(5) })
                {
                    // As in the payment test, the database is upgraded before use.
                    Assert.Contains("\"IsSuccess\":true", await Body(await client.GetAsync("admin/settings/UpgradeRPDB")));
                    // The admin's WAP admin API settings, checked by listing WAP's plans.
                    var wap = new { WAPAdminEndpointUrl = "http://127.0.0.1:30004/", WAPAdminUserDomain = "WAP", WAPAdminUserName = "admin", WAPAdminUserPassword = "admin",
                        WAPAdminAuthType = "WINDOWS", AuthSiteEndPoint = "http://127.0.0.1:30072/", WAPAdminImpersonationLogOnType = "LOGON32_LOGON_NETWORK" };
                    // The settings are saved as JSON text in the WapAdminApiEndpointSettings
                    // group.
                    await Body(await client.PutAsJsonAsync("admin/settings/SaveSettingsGroup", new SettingsGroupIn { GroupName = "WapAdminApiEndpointSettings", EntityJson = Newtonsoft.Json.JsonConvert.SerializeObject(wap) }));

                    var blocked = new UsageEvent<PlanAddOnReference> { Method = "DELETE", EntityParentId = "sub-served-wap", Entity = new PlanAddOnReference { AddOnId = "addon-blocked" } };
                    var refused = await client.PostAsJsonAsync("BillingAdapter/subscriptionAddons", blocked);
                    // The add-on whose billing quota forbids deletion is refused with 403 and the
                    // failure message.
                    Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
                    Assert.Contains("Quota\u00A0validation\u00A0failed", await Body(refused, false));
                    // An add-on without a billing quota may go.
                    var legacy = new UsageEvent<PlanAddOnReference> { Method = "DELETE", EntityParentId = "sub-served-wap", Entity = new PlanAddOnReference { AddOnId = "addon-legacy" } };
                    // The add-on whose only quota belongs to another service is deleted and
                    // answered with OK.
                    Assert.Contains("OK", await Body(await client.PostAsJsonAsync("BillingAdapter/subscriptionAddons", legacy)));
                }
            }
            finally { PaymentsTests.ServeBillingApi("stop", 18721, 18722, "/tmp/selbelix-billing-api-wap"); }
        }
        [Fact]
        public async Task Subscriptions_UpdateRefusedWithoutLicence_DeleteRemovesIt()
        {
            const string id = "7f0c1e2a-0000-4000-8000-000000000004";
            using (var db = Db())
            {
                db.Add(new SubscriptionData { SubscriptionId = id, PlanName = "Crud plan", AdminId = "pia@billing.test" });
                db.SaveChanges();
            }
            using (var client = Client())
            {
                // The update is refused by the licence check.
                var update = await client.PutAsJsonAsync("admin/subscriptions", new WapSubscription { SubscriptionId = id, AdminId = "pia@billing.test", SubscriptionName = "Renamed" });
                Assert.Contains("No valid license for Core", await Body(update, false));

                // The delete succeeds and leaves the row in place, marked IsDeleted, so Single
                // still finds it.
                await Body(await client.DeleteAsync("admin/subscriptions/" + id));
                using (var db = Db()) Assert.True(db.Subscriptions.Single(s => s.SubscriptionId == id).IsDeleted);
            }
        }

        [Fact]
        public async Task UserAndResourceCredits_AddedByTheAdmin_BalanceAndRemainingCredit()
        {
            using (var db = Db())
            {
                db.Add(new SubscriptionData { SubscriptionId = "sub-api-credit", PlanName = "Credit plan", AdminId = "quinn@billing.test", PricingProfileId = db.ListPricingProfileData().Single(p => p.ProfileName == "default").Id });
                // The summary row starts at the current month and ends one second before the next,
                // with a cost of 4 for 4 units.
                var month = db.GetCurrentMonth();
                db.BillingMonthlyRunningSummaries.Add(new BillingMonthlyRunningSummaryData { SubscriptionId = "sub-api-credit", ProviderName = "crprov", ServiceType = "vm", MeteredResourceName = "cpu",
                    Count = 1, Units = 4, BillableUnits = 4, Cost = 4m, BillableCost = 4m, UsageCost = 4m, StartTime = month, EndTime = month.AddMonths(1).AddSeconds(-1), CreatedTime = DateTime.UtcNow });
                db.SaveChanges();
            }
            using (var client = Client())
            {
                await Body(await client.PostAsJsonAsync("admin/UserCredits/AddUserCredits", new UserCreditsInfo { UserId = "quinn@billing.test", CreditBalance = 15m }));
                // The balance equals the one credit added, 15.
                Assert.Contains("\"Result\":15", await Body(await client.GetAsync("api/credits/azurepack/CurrentBalance?userId=quinn@billing.test")));
                // The listing runs the given T-SQL cost summary for the active user while reading the balances (MARS): 15 less this month's 4.
                Assert.Contains("\"RemainingCredits\":11", await Body(await client.GetAsync("admin/UserCredits/ListUserCredits")));

                // A recurring monthly unit credit of 100 for the cpu resource, starting a day ago
                // and ending a month from now.
                var credit = new ResourceCreditDefinitionInfo { SubscriptionId = "sub-api-credit", ProviderName = "crprov", ServiceType = "vm", MeteredResourcePricingName = "cpu",
                    CreditType = ResourceCreditType.UnitCredit, CreditFrequency = ResourceCreditFrequency.RecurringMonthly, Credit = 100m, StartDate = DateTime.UtcNow.AddDays(-1), EndDate = DateTime.UtcNow.AddMonths(1) };
                await Body(await client.PostAsJsonAsync("admin/ResourceCredits/AddResourceCredit", credit));
                var remaining = await Body(await client.PostAsJsonAsync("admin/ResourceCredits/GetRemainingResourceCredit",
                    new RemainingResourceCreditIn { SubscriptionId = "sub-api-credit", CreditType = ResourceCreditType.UnitCredit, MeteredResourcePricingName = "cpu" }));
                // The remaining credit is expected to be the full 100.
                Assert.Contains("\"RemainingCredit\":100", remaining);
            }
        }
    }
}
