/*
 * Hosts the Azure Stack billing resource provider in process through ASP.NET Web API's HttpServer
 * and drives it with HttpClient, so requests never touch a socket. The provider reaches the
 * billing API over HTTP, so tests that need it start BillingApiOnLocalhost, which serves that API
 * from an HttpListener on the provider's configured endpoint. Test databases are created once
 * through Lazy fields and are seeded and checked with BillingDbContext, before and after the API
 * runs. Tenant routes read the caller from HttpContext.Current, which CallerRequest and SendAs set
 * and always clear in a finally block. One test instead serves the billing API out of process
 * through PaymentsTests.ServeBillingApi, and a module initializer reads the provider's settings
 * first.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web.Http;
using System.Web.Http.Dependencies;
using Microsoft.Azure.ResourceProvider.Authorization;
using Microsoft.Azure.ResourceProvider.WebApiLayer.Http;
using SelbeLix.AzureStack.Billing.RP.Web.ApiControllers;
using SelbeLix.AzureStack.Billing.RP.Web.Common;
using SelbeLix.AzureStack.Billing.RP.Web.ErrorHandling;
using SelbeLix.AzureStack.Billing.RP.Web.Providers;
using SelbeLix.AzureStack.Billing.RP.Web.Repositories;
using SelbeLix.Csp.Common.Models;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Common;
using Xunit;

namespace SelbeLix.Tests
{
    // The Azure Stack billing resource provider hosted in-process: its attribute routes, certificate
    // handler, exception filter and the subscription controller with its provider and repository.
    public class AzureStackRpTests
    {
        /// <summary>
        /// This id appears in every route built here and in the error texts the subscription tests
        /// expect.
        /// </summary>
        private const string SubscriptionId = "7b2d0a3c-1e55-4e8a-9c1f-2f1a5e6d4b21";

        // The provider's own configuration (handlers, exception filter, ControllerDependencyResolver, attribute routes).
        private static HttpClient HostAsConfigured()
        {
            // A fresh configuration per call, so each client gets its own pipeline and resolver.
            var config = new HttpConfiguration();
            // Register installs the provider's handlers, exception filter, dependency resolver and
            // attribute routes.
            SelbeLix.AzureStack.Billing.RP.Web.WebApiConfig.Register(config, new TraceLogger());
            // This runs after Register, so controller discovery is limited to the provider's
            // assembly, whatever Register set.
            OwnControllersOnly(config, typeof(SubscriptionsController));
            // EnsureInitialized builds the routes now, so a route or resolver error surfaces here
            // rather than inside the first request.
            config.EnsureInitialized();
            // The HttpClient sends straight into the in-memory server. Only the URL's path
            // matters, for route matching.
            return new HttpClient(new HttpServer(config));
        }

        // The same pipeline with another certificate handler.
        private static HttpClient Host(CertificateAuthorizationDelegatingHandler certificateHandler)
        {
            var config = new HttpConfiguration();
            // The given certificate handler takes the place of the one Register would install.
            config.MessageHandlers.Add(certificateHandler);
            // The same exception filter is added, so refusals are shaped as the configured
            // pipeline shapes them.
            config.Filters.Add(new ResourceProviderExceptionFilterAttribute(new TraceLogger()));
            // SubscriptionsResolver builds only the subscription controller and its provider and
            // repository.
            config.DependencyResolver = new SubscriptionsResolver();
            // Without Register, the attribute routes must be mapped here by hand.
            config.MapHttpAttributeRoutes();
            OwnControllersOnly(config, typeof(SubscriptionsController));
            config.EnsureInitialized();
            return new HttpClient(new HttpServer(config));
        }

        // The provider and the billing API each run as their own web app; in the test process both are loaded,
        // and their like-named controllers (SubscriptionsController, AdminCspController, ...) would be ambiguous.
        private static void OwnControllersOnly(HttpConfiguration config, Type controller) =>
            config.Services.Replace(typeof(System.Web.Http.Dispatcher.IAssembliesResolver), new OneAssembly(controller.Assembly));

        /// <summary>
        /// Returning a single assembly means Web API looks for controller types only there, so
        /// same-named controllers elsewhere in the test process are never seen.
        /// </summary>
        private sealed class OneAssembly : System.Web.Http.Dispatcher.IAssembliesResolver
        {
            private readonly System.Reflection.Assembly assembly;
            public OneAssembly(System.Reflection.Assembly assembly) { this.assembly = assembly; }
            /// <summary>
            /// A new one-element array is returned on every call.
            /// </summary>
            public System.Collections.Generic.ICollection<System.Reflection.Assembly> GetAssemblies() => new[] { assembly };
        }

        /// <summary>
        /// The JSON body is built by concatenation with no escaping, so no argument may contain a
        /// quote. quotaIds is inserted as raw JSON array text, for example "[]".
        /// </summary>
        private static HttpResponseMessage PutSubscription(HttpClient client, string state, string ns, string quotaType, string quotaIds)
        {
            // The state, namespace, quota type and quota ids are the only parts that change;
            // location and tenant id are fixed.
            var body = "{\"state\":\"" + state + "\",\"registrationDate\":\"2026-12-13\",\"properties\":{\"namespace\":\"" + ns
                + "\",\"location\":\"local\",\"quotaType\":\"" + quotaType + "\",\"quotaIds\":" + quotaIds + ",\"tenantId\":\"t1\"}}";
            var request = new HttpRequestMessage(HttpMethod.Put, "http://127.0.0.1/subscriptions/" + SubscriptionId)
            {
                Content = new StringContent(body, Encoding.UTF8, "application/json")
            };
            // This header names the calling principal.
            request.Headers.Add("x-ms-client-principal-name", "admin@selbelix.local");
            // The call blocks on the response; the in-memory server runs the whole pipeline before
            // returning.
            return client.SendAsync(request).Result;
        }

        [Fact]
        public void AdminSubscriptionNotificationIsTakenAndWarnedOneRefused()
        {
            // Both calls go through one client and therefore one configured pipeline.
            var client = HostAsConfigured();

            // An admin-namespace subscription in the Registered state is accepted with Created,
            // and the stored namespace is echoed back.
            var registered = PutSubscription(client, "Registered", "SelbeLix.Billing.Admin", "Anonymous", "[]");
            Assert.Equal(HttpStatusCode.Created, registered.StatusCode);
            Assert.Contains("\"namespace\":\"SelbeLix.Billing.Admin\"", registered.Content.ReadAsStringAsync().Result);

            // The same admin subscription in the Warned state is refused with BadRequest.
            var warned = PutSubscription(client, "Warned", "SelbeLix.Billing.Admin", "Anonymous", "[]");
            Assert.Equal(HttpStatusCode.BadRequest, warned.StatusCode);
            // The message names both the refused state and the subscription id.
            Assert.Contains("The admin subscription state 'Warned' is not valid for subscription '" + SubscriptionId + "'", warned.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void TenantSubscriptionWithUnreadableQuotaIsRejected()
        {
            // An Explicit quota whose id cannot be read is refused before anything is stored.
            var response = PutSubscription(HostAsConfigured(), "Registered", "SelbeLix.Billing", "Explicit", "[\"not-a-quota-id\"]");

            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            // The message names the subscription whose quota was refused.
            Assert.Contains("The quota given for subscription '" + SubscriptionId + "' is not valid.", response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void RequestWithoutAcceptedCertificateIsRefused()
        {
            // The request carries no client certificate, and the provider's list of thumbprints is
            // empty, so IsAuthorized returns false.
            var response = PutSubscription(Host(new CertificateAuthorizationDelegatingHandler(new KnownCertificatesOnly())), "Registered", "SelbeLix.Billing.Admin", "Anonymous", "[]");

            // A failed certificate check answers Forbidden.
            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
            Assert.Contains("not authorized", response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void TenantInvoiceResourcePutIsAnsweredWithTheResource()
        {
            // This tenant route needs no BillingApiOnLocalhost and no caller header.
            var request = new HttpRequestMessage(HttpMethod.Put, "http://127.0.0.1/subscriptions/" + SubscriptionId + "/providers/SelbeLix.Billing/locations/local/invoices/inv-42")
            {
                Content = new StringContent("{\"name\":\"inv-42\",\"location\":\"local\",\"properties\":{\"amount\":12.5}}", Encoding.UTF8, "application/json")
            };

            // A new configured host is built for this single request.
            var response = HostAsConfigured().SendAsync(request).Result;

            // The PUT answers OK, not Created, with the resource in the body.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var body = response.Content.ReadAsStringAsync().Result;
            // The body echoes both the name and the amount that were sent.
            Assert.Contains("inv-42", body);
            Assert.Contains("12.5", body);
        }

        // The billing database behind the billing API for the jobs below: migrated and seeded once (null when it is).
        private const string RpDatabaseName = "selbelix_test_azurestackrp";
        /// <summary>
        /// Lazy runs BillingTestDatabase.Create once per test run, whichever test touches Value
        /// first. Success returns null; failure returns the error text, or "not initialized" when
        /// Create gives none.
        /// </summary>
        private static readonly Lazy<string> RpDatabase = new Lazy<string>(() =>
        {
            string error;
            // Every test that uses this database asserts that Value is null, so a failed creation
            // fails the test with the error text as the message.
            return BillingTestDatabase.Create(RpDatabaseName, out error) ? null : error ?? "not initialized";
        });

        [Fact]
        public void AdminPricingProfileDetailsUpdateReachesTheBillingApi()
        {
            // Reading Value triggers the one-time database creation if no earlier test has.
            Assert.Null(RpDatabase.Value);
            // Profile 1 must already exist in the database after migration and seeding; the test
            // does not add it.
            var profileUrl = "http://127.0.0.1/subscriptions/" + SubscriptionId + "/providers/SelbeLix.Billing.Admin/locations/local/pricingProfiles/1";
            // The provider's controllers call the billing API over HTTP, so that API must be
            // listening for the whole test. Dispose stops it and removes its database settings.
            using (new BillingApiOnLocalhost(RpDatabaseName))
            {
                var client = HostAsConfigured();
                // The profile is read as raw JSON, so only the Advertisement field changes and
                // every other field goes back unchanged.
                var profile = Newtonsoft.Json.Linq.JObject.Parse(client.GetStringAsync(profileUrl).Result);
                profile["Advertisement"] = "Winter offer";

                // The whole edited profile is sent to the UpdateDetails sub-route of the same URL.
                var put = client.PutAsync(profileUrl + "/UpdateDetails", new StringContent(profile.ToString(), Encoding.UTF8, "application/json")).Result;

                Assert.Equal(HttpStatusCode.OK, put.StatusCode);
                // A second GET reads the change back from the billing API.
                Assert.Contains("\"Advertisement\":\"Winter offer\"", client.GetStringAsync(profileUrl).Result);
            }
        }

        [Fact]
        public void AdminCspCustomerProfilesComeFromTheBillingApi()
        {
            Assert.Null(RpDatabase.Value);
            // Rows are written straight to the database before the API starts, so the API only
            // reads them.
            using (var db = new BillingDbContext("Data Source=127.0.0.1;Initial Catalog=" + RpDatabaseName + ";User ID=selbelix;Password=selbelix"))
            {
                // The customer profile is stored against a subscription and an email, with Pending
                // as both the status and the sign-up state.
                db.AddCspCustomerProfile(new CspCustomerOut
                {
                    Id = "cust-rp",
                    CompanyProfile = new CspCompanyProfileOut { Domain = "fabrikam.example.test", TenantId = "tenant-rp" },
                    BillingProfile = new CspBillingProfileOut { FirstName = "Ana", LastName = "Ruiz", Email = "ana@example.test", DefaultAddress = new CspAddressOut { City = "Lima" } }
                }, "sub-csp-rp", "ana@example.test", "Pending", TenantSignupStateEnum.Pending);
                db.SaveChanges();
            }

            using (new BillingApiOnLocalhost(RpDatabaseName))
            {
                // This admin CSP route is answered from the billing API's stored customer
                // profiles.
                var response = HostAsConfigured().GetAsync("http://127.0.0.1/subscriptions/" + SubscriptionId + "/providers/SelbeLix.Billing.Admin/locations/local/csp/getCustomerProfiles").Result;

                var body = response.Content.ReadAsStringAsync().Result;
                // On failure, the assertion shows the response body.
                Assert.True(response.StatusCode == HttpStatusCode.OK, body);
                Assert.Contains("\"SubscriptionId\":\"sub-csp-rp\"", body);
                // The display name joins the billing first name and the company's tenant id with "
                // - ".
                Assert.Contains("\"displayName\":\"Ana - tenant-rp\"", body);
            }
        }

        [Fact]
        public void AdminMeteredResourcesOfAProfileListedFromTheBillingApi()
        {
            Assert.Null(RpDatabase.Value);
            int profileId;
            using (var db = new BillingDbContext("Data Source=127.0.0.1;Initial Catalog=" + RpDatabaseName + ";User ID=selbelix;Password=selbelix"))
            {
                // Single requires the seeded "default" pricing profile to exist exactly once, and
                // the metered resource is attached to it.
                profileId = db.ListPricingProfileData().Single(p => p.ProfileName == "default").Id;
                // The price is a monthly unit price of 1.75, which the listing must show.
                db.MeteredResourcePricing.Add(new SelbeLix.WAP.Billing.Persistence.Sql.MeteredResourcePricingData { PricingProfileId = profileId, ProviderName = "rpprov", ServiceType = "vm",
                    MeteredResourceName = "rpdisk", MeteredResourceDisplayName = "RP disk", MonthlyUnitPrice = 1.75m, Region = "default", IsCollectionEnabled = true });
                db.SaveChanges();
            }

            using (new BillingApiOnLocalhost(RpDatabaseName))
            {
                // The profile id goes into the route, so only this profile's metered resources are
                // listed.
                var response = HostAsConfigured().GetAsync("http://127.0.0.1/subscriptions/" + SubscriptionId + "/providers/SelbeLix.Billing.Admin/locations/local/meteredResource/" + profileId + "/listMeteredResources").Result;

                var body = response.Content.ReadAsStringAsync().Result;
                Assert.True(response.StatusCode == HttpStatusCode.OK, body);
                Assert.Contains("RP disk", body);
                Assert.Contains("1.75", body);
            }
        }

        [Fact]
        public void GalleryPublishingWithoutCspConfiguredIsRefused()
        {
            Assert.Null(RpDatabase.Value);
            using (new BillingApiOnLocalhost(RpDatabaseName))
            {
                var response = HostAsConfigured().PostAsync("http://127.0.0.1/subscriptions/" + SubscriptionId + "/providers/SelbeLix.Billing.Admin/locations/local/csp/publishToGallery",
                    new StringContent("{\"CspOfferIds\":[\"offer-1\"]}", Encoding.UTF8, "application/json")).Result;

                // The billing API finds no Partner Center client (CSP is not set up), so no offer is listed and nothing is published.
                Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
                // The body carries the filter's generic text, not the billing API's own error.
                Assert.Contains("An internal server error occurred", response.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void TenantLicenceFeaturesShowTheCallersApprovedProfile()
        {
            Assert.Null(RpDatabase.Value);
            // The profile is stored as Approved, which the feature listing reports.
            AddTenantProfile("rosa@example.test", "Rosa");

            using (new BillingApiOnLocalhost(RpDatabaseName))
            {
                // What the web host sets for the request: its HttpContext, carrying the caller's header, which the tenant providers read.
                System.Web.HttpContext.Current = new System.Web.HttpContext(new CallerRequest("rosa@example.test"));
                // The finally block clears HttpContext.Current, so later tests on this thread do
                // not see this caller.
                try
                {
                    var request = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1/subscriptions/" + SubscriptionId + "/providers/SelbeLix.Billing/locations/local/license/tenantLicense");
                    // The caller is given both in the request header and in the HttpContext set
                    // above.
                    request.Headers.Add("x-ms-client-principal-name", "rosa@example.test");
                    var response = HostAsConfigured().SendAsync(request).Result;

                    var body = response.Content.ReadAsStringAsync().Result;
                    Assert.True(response.StatusCode == HttpStatusCode.OK, body);
                    // IsTenantApproved is serialized as the string "True", not as a JSON boolean.
                    Assert.Contains("\"IsTenantApproved\":\"True\"", body);
                }
                finally { System.Web.HttpContext.Current = null; }
            }
        }

        /// <summary>
        /// The base admin route ends with a slash, so each test appends its route name straight
        /// after it.
        /// </summary>
        private const string Admin = "http://127.0.0.1/subscriptions/" + SubscriptionId + "/providers/SelbeLix.Billing.Admin/locations/local/";
        /// <summary>
        /// A new context on the RP test database. Callers dispose it with using.
        /// </summary>
        private static BillingDbContext RpDb() => new BillingDbContext("Data Source=127.0.0.1;Initial Catalog=" + RpDatabaseName + ";User ID=selbelix;Password=selbelix");

        /// <summary>
        /// Ok asserts status OK with the body as the failure message, then returns the body so
        /// calls can be chained inside other assertions.
        /// </summary>
        private static string Ok(HttpResponseMessage response)
        {
            var body = response.Content.ReadAsStringAsync().Result;
            // A non-OK status fails here, before any content check.
            Assert.True(response.StatusCode == HttpStatusCode.OK, body);
            return body;
        }

        /// <summary>
        /// Values are serialized with Json.NET as a UTF-8 JSON body.
        /// </summary>
        private static StringContent Json(object value) => new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json");

        [Fact]
        public void AdminBillingQuotaAddedThenListed()
        {
            Assert.Null(RpDatabase.Value);
            using (new BillingApiOnLocalhost(RpDatabaseName))
            {
                var client = HostAsConfigured();
                // The quota's name is taken from the route; the body carries only its settings.
                Ok(client.PutAsync(Admin + "quotas/AddBillingQuota/rp-quota", Json(new SelbeLix.WAP.Billing.Common.DataContracts.BillingQuotaSettings { EnableEmailNotification = true })).Result);
                // The listing must include the quota that was just added.
                Assert.Contains("rp-quota", Ok(client.GetAsync(Admin + "quotas/ListBillingQuotas").Result));
            }
        }

        [Fact]
        public void AdminNotificationRulesListTheStoredAlertRule()
        {
            Assert.Null(RpDatabase.Value);
            using (var db = RpDb())
            {
                // The rule is stored the way the alert mapper builds it from a notification rule:
                // a low-credit rule with a less-than condition of 10 and a greater-than condition
                // of 0.
                db.AlertRules.Add(new SelbeLix.WAP.Billing.Persistence.Sql.Data.AlertRuleData(SelbeLix.Billing.WAP.Alerts.Mappers.LowCreditValueRuleMapper.MapToAlertRule(new SelbeLix.WAP.Billing.Common.Alerts.NotificationRuleIn
                {
                    DisplayName = "RP low credit", Applicability = "AllSubscriptions", NotificationEmails = "ops@rp.test", IsEnabled = true,
                    RuleParams = new System.Collections.Generic.Dictionary<string, string> { { SelbeLix.Billing.WAP.Alerts.RuleProviders.LowCreditValueAlertRuleProvider.Condition_LessThan, "10" }, { SelbeLix.Billing.WAP.Alerts.RuleProviders.LowCreditValueAlertRuleProvider.Condition_GreaterThan, "0" } }
                })));
                db.SaveChanges();
            }
            using (new BillingApiOnLocalhost(RpDatabaseName))
            {
                // The admin listing reads the stored rule back through the billing API.
                var rules = Ok(HostAsConfigured().GetAsync(Admin + "adminNotificationRules").Result);
                Assert.Contains("RP low credit", rules);
                Assert.Contains("ops@rp.test", rules);
            }
        }

        [Fact]
        public void AdminMiscSettingsSavedThenReadBackInTheSettingsGroup()
        {
            Assert.Null(RpDatabase.Value);
            using (new BillingApiOnLocalhost(RpDatabaseName))
            {
                var client = HostAsConfigured();
                // The whole settings group is read first, so that only its misc section is sent
                // back.
                var group = Newtonsoft.Json.Linq.JObject.Parse(Ok(client.GetAsync(Admin + "adminSettingsGroup").Result));
                // The cast throws if the group has no MiscSettings object.
                var misc = (Newtonsoft.Json.Linq.JObject)group["MiscSettings"];
                // Only this one flag is changed; every other misc setting goes back as it was
                // read.
                misc["IsSyncingAzsSubscriptionsEnabled"] = true;
                Ok(client.PutAsync(Admin + "updateMiscSettings", new StringContent(misc.ToString(), Encoding.UTF8, "application/json")).Result);
                // Reading the group again shows the flag saved.
                Assert.Contains("\"IsSyncingAzsSubscriptionsEnabled\":true", Ok(client.GetAsync(Admin + "adminSettingsGroup").Result));
            }
        }

        [Fact]
        public void AdminUsageAggregationStatusAndAgentLogsComeFromTheBillingApi()
        {
            Assert.Null(RpDatabase.Value);
            using (var db = RpDb())
            {
                // A single agent log row, which the log listing must return.
                db.AgentLogs.Add(new SelbeLix.WAP.Billing.Persistence.Sql.Data.Agent.AgentLogData { ComputerName = "rp-agent-host", ComponentId = "UsageCollector", Timestamp = DateTime.UtcNow, Message = "Collected 3 records" });
                db.SaveChanges();
            }
            using (new BillingApiOnLocalhost(RpDatabaseName))
            {
                var client = HostAsConfigured();
                // The status response is only checked for a "States" field.
                Assert.Contains("States", Ok(client.GetAsync(Admin + "usageAggregationStatus").Result));
                var logs = Ok(client.GetAsync(Admin + "usageAggregationStatus/getAgentLogs").Result);
                Assert.Contains("rp-agent-host", logs);
                Assert.Contains("Collected 3 records", logs);
            }
        }

        [Fact]
        public void AdminUserProfilesListTheTenantsProfile()
        {
            Assert.Null(RpDatabase.Value);
            // The profile is stored before the API starts, so the admin listing includes it.
            AddTenantProfile("uma@example.test", "Uma");
            using (new BillingApiOnLocalhost(RpDatabaseName))
                Assert.Contains("uma@example.test", Ok(HostAsConfigured().GetAsync(Admin + "adminUserProfiles").Result));
        }

        [Fact]
        public void AdminAndTenantCreditListingsShowTheCreditLeftAfterTheMonthsCost()
        {
            Assert.Null(RpDatabase.Value);
            using (var db = RpDb())
            {
                // Both the summary and the credit fall in the billing API's current month.
                var month = db.GetCurrentMonth();
                var profile = db.ListPricingProfileData().Single(p => p.ProfileName == "default");
                // The subscription's admin is the user who is given the credit below.
                db.Add(new SelbeLix.WAP.Billing.Persistence.Sql.Data.SubscriptionData { SubscriptionId = "sub-rp-credit", PlanName = "RP credit plan", AdminId = "vera@rp.test", PricingProfileId = profile.Id });
                // The month's running cost for the subscription is 6, spanning from the first
                // second to the last second of the month.
                db.BillingMonthlyRunningSummaries.Add(new BillingMonthlyRunningSummaryData { SubscriptionId = "sub-rp-credit", ProviderName = "rpprov", ServiceType = "vm", MeteredResourceName = "cpu",
                    Count = 1, Units = 6, BillableUnits = 6, Cost = 6m, BillableCost = 6m, UsageCost = 6m, StartTime = month, EndTime = month.AddMonths(1).AddSeconds(-1), CreatedTime = DateTime.UtcNow });
                // A credit of 20 in the profile's currency: 20 minus the month's cost of 6 leaves
                // the 14 that both listings assert.
                db.AddUserCredit("vera@rp.test", profile.ISOCurrencySymbol, 20m, false, "Admin");
                db.SaveChanges();
            }
            using (new BillingApiOnLocalhost(RpDatabaseName))
            {
                // The admin listing needs no caller context.
                Assert.Contains("\"RemainingCredits\":14", Ok(HostAsConfigured().GetAsync(Admin + "userCredits").Result));
                // The tenant listing reads its caller from HttpContext, so one is set just for
                // that call.
                System.Web.HttpContext.Current = new System.Web.HttpContext(new CallerRequest("vera@rp.test"));
                try
                {
                    var request = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1/subscriptions/" + SubscriptionId + "/providers/SelbeLix.Billing/locations/local/userCredits");
                    request.Headers.Add("x-ms-client-principal-name", "vera@rp.test");
                    // The tenant route shows the same remaining credit as the admin listing.
                    Assert.Contains("\"RemainingCredits\":14", Ok(HostAsConfigured().SendAsync(request).Result));
                }
                finally { System.Web.HttpContext.Current = null; }
            }
        }

        [Fact]
        public void TenantCurrentOverviewShowsTheMonthsCostOfTheCallersSubscription()
        {
            Assert.Null(RpDatabase.Value);
            // The first day of the current UTC month, matching the period the tenant overview
            // reads.
            var month = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1);
            using (var db = RpDb())
            {
                // What the usage aggregator keeps for the month: the subscription's and its owner's cost summaries.
                var summary = new SelbeLix.WAP.Billing.Common.DataContracts.BillingSubscriptionUsageSummary { SubscriptionId = "sub-rp-tenant", AccountAdminEmailId = "lena@rp.test", PlanName = "RP plan", ISOCurrencySymbol = "USD", TotalCost = 7.25m };
                // The owner's summary is keyed under its currency inside the history entry.
                var owner = new SelbeLix.WAP.Billing.Common.DataContracts.BillingUserUsageSummary { UserId = "lena@rp.test", ISOCurrencySymbol = "USD", SubscriptionsCount = 1, TotalCost = 7.25m };
                // The history entry spans the month and holds both summaries, the subscription's
                // and its owner's.
                db.BillingHistory.Add(new BillingHistoryData { StartTime = month, EndTime = month.AddMonths(1), BillingHistory = new SelbeLix.WAP.Billing.Common.DataContracts.BillingUsageSummaryListOut {
                    Subscriptions = new System.Collections.Generic.List<SelbeLix.WAP.Billing.Common.DataContracts.BillingSubscriptionUsageSummary> { summary },
                    Users = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<SelbeLix.WAP.Billing.Common.DataContracts.BillingUserUsageSummary>> { { "USD", new System.Collections.Generic.List<SelbeLix.WAP.Billing.Common.DataContracts.BillingUserUsageSummary> { owner } } } } });
                db.SaveChanges();
            }
            using (new BillingApiOnLocalhost(RpDatabaseName))
            {
                System.Web.HttpContext.Current = new System.Web.HttpContext(new CallerRequest("lena@rp.test"));
                try
                {
                    // The POST body is the list of subscription ids whose overview is wanted.
                    var request = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1/subscriptions/" + SubscriptionId + "/providers/SelbeLix.Billing/overviews/userCurrentOverview") { Content = Json(new[] { "sub-rp-tenant" }) };
                    request.Headers.Add("x-ms-client-principal-name", "lena@rp.test");
                    var body = Ok(HostAsConfigured().SendAsync(request).Result);
                    // The owner's user id comes back with " (Owner)" appended, and with IsOwner
                    // set to true.
                    Assert.Contains("\"UserId\":\"lena@rp.test (Owner)\",\"IsOwner\":true", body);
                    // The total cost is the summary's 7.25.
                    Assert.Contains("\"TotalCost\":7.25", body);
                }
                finally { System.Web.HttpContext.Current = null; }
            }
        }

        // Usage and history: the tenant downloads a month of the subscription's stored daily usage as CSV.
        [Fact]
        public void TenantUsageHistoryDownloadsTheMonthsDailyUsageAsCsv()
        {
            Assert.Null(RpDatabase.Value);
            // The route uses this subscription instead of SubscriptionId, so the download covers
            // only the record stored here.
            const string sub = "3c9e1f20-5a7b-4d2e-8f61-0b4c7d9e2a15";
            // The query's startDate below is this month's first day.
            var month = new DateTime(2026, 10, 1);
            using (var db = RpDb())
            {
                var profile = db.ListPricingProfileData().Single(p => p.ProfileName == "default");
                db.Add(new SelbeLix.WAP.Billing.Persistence.Sql.Data.SubscriptionData { SubscriptionId = sub, PlanName = "RP usage plan", AdminId = "ivo@rp.test", PricingProfileId = profile.Id });
                // The daily record spans the month's third day, so it falls inside the requested
                // month.
                db.AddBillingDailyRecord(new BillingDailyData(sub, "rpprov", "vm", "vm-rp-1", "rp-cpu", month.AddDays(2), month.AddDays(3))
                { Count = 1, Units = 8, Cost = 4.5m, BillableUnits = 8, BillableCost = 4.5m, MeteredResourceDisplayName = "RP cpu hours", Properties = new System.Collections.Generic.Dictionary<string, string> { { "Name", "rp-vm" } }, CreatedTime = DateTime.UtcNow });
                db.SaveChanges();
            }
            using (new BillingApiOnLocalhost(RpDatabaseName))
            {
                // SendAs supplies the caller header and the request context that the tenant
                // providers read.
                var response = SendAs("ivo@rp.test", new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1/subscriptions/" + sub + "/providers/SelbeLix.Billing/invoices/0/DownloadUsageHistory?startDate=2026-10-01"));
                var csv = Ok(response);
                // The download is answered as CSV, not JSON.
                Assert.Equal("text/csv", response.Content.Headers.ContentType.MediaType);
                // The CSV carries the metered resource's display name and its cost.
                Assert.Contains("RP cpu hours", csv);
                Assert.Contains("4.5", csv);
            }
        }

        // CSP: the tenant signs up a CSP customer, the admin lists the Partner Center offers, the tenant buys one.
        [Fact]
        public void TenantBuysACspOfferTheAdminListsFromPartnerCenter()
        {
            // The CSP tests use their own database, which has CSP set up and an offer registered.
            Assert.Null(CspDatabase.Value);
            const string sub = "5e1a7c42-9b3d-4f60-a2c8-6d0e4b1f3a97";
            using (var db = new BillingDbContext("Data Source=127.0.0.1;Initial Catalog=" + CspDatabaseName + ";User ID=selbelix;Password=selbelix"))
            {
                // The subscription is stored without a pricing profile, which is all the CSP flow
                // here needs.
                db.Add(new SelbeLix.WAP.Billing.Persistence.Sql.Data.SubscriptionData { SubscriptionId = sub, PlanName = "RP csp plan", AdminId = "kai@rp.test" });
                db.SaveChanges();
            }
            // The tenant CSP base route ends with a slash, so sub-routes can be appended.
            var tenant = "http://127.0.0.1/subscriptions/" + sub + "/providers/SelbeLix.Billing/locations/local/Csp/";
            using (new BillingApiOnLocalhost(CspDatabaseName))
            {
                // The tenant first signs up a CSP customer for the subscription; the purchase
                // below assumes it exists.
                Ok(SendAs("kai@rp.test", new HttpRequestMessage(HttpMethod.Post, tenant + "createCspCustomerProfile") { Content = Json(new CspCustomerIn
                    { SubscriptionId = sub, CompanyName = "Kai Ltd", Domain = "kailtd", FirstName = "Kai", LastName = "Sato", Email = "kai@rp.test", City = "Osaka", Country = "JP" }) }));
                // The admin offer listing shows the name of the offer that CspDatabase registered.
                Assert.Contains("Office Rp", Ok(HostAsConfigured().GetAsync(Admin + "csp").Result));

                // The order names the CSP-enabled subscription and one line item: two units of the
                // registered offer.
                var order = new SelbeLix.AzureStack.Billing.Extension.DataModels.PurchaseLicenseModel { CspEnabledSubscriptions = new System.Collections.Generic.List<string> { sub },
                    CspOrderIn = new CspOrderIn { LineItems = { new CspOrderLineItemIn { LineItemNumber = 0, OfferId = "offer-rp-1", FriendlyName = "Office for Kai", Quantity = 2 } } } };
                // The purchase answer echoes the line item's friendly name.
                Assert.Contains("Office for Kai", Ok(SendAs("kai@rp.test", new HttpRequestMessage(HttpMethod.Put, tenant + "cspOffers/offer-rp-1/purchase") { Content = Json(order) })));
            }
        }

        // A billing database with CSP set up (the billing API's Csp settings) and an offer in the Partner Center stand-in's account.
        private const string CspDatabaseName = "selbelix_test_azurestackrp_csp";
        /// <summary>
        /// Creation, CSP settings and offer registration run once. The settings and offer are
        /// skipped when creation fails, and only that error is returned.
        /// </summary>
        private static readonly Lazy<string> CspDatabase = new Lazy<string>(() =>
        {
            string error;
            if (!BillingTestDatabase.Create(CspDatabaseName, out error)) return error ?? "not initialized";
            // The same id is both the stored application id setting and the Partner Center account
            // that holds the offer, which ties the two together.
            const string appId = "app-rp-csp";
            using (var db = new BillingDbContext("Data Source=127.0.0.1;Initial Catalog=" + CspDatabaseName + ";User ID=selbelix;Password=selbelix"))
            {
                // These settings form the "Csp" group that the billing API reads to sign in to
                // Partner Center.
                foreach (var setting in new System.Collections.Generic.Dictionary<string, string> { { "AuthenticationAuthorityEndpoint", "http://127.0.0.1:30091/" }, { "AuthenticationApplicationId", appId },
                    { "ApplicationSecret", "secret" }, { "Domain", "partner.rp.test" }, { "DefaultAuthenticationType", "App" }, { "Market", "US" } })
                    db.AddOrUpdateAppSetting(new SelbeLix.WAP.Billing.Common.DataContracts.AppSettingInfo { Group = "Csp", Key = setting.Key, Value = setting.Value, LastUpdatedTime = DateTime.UtcNow });
                // The settings are saved before the offer is registered.
                db.SaveChanges();
            }
            // The offer is registered for the US market, matching the Market setting.
            Microsoft.Store.PartnerCenter.PartnerAccount.For(appId).AddOffer("US", new Microsoft.Store.PartnerCenter.Models.Offers.Offer
            {
                Id = "offer-rp-1", Name = "Office Rp", Country = "US", IsAvailableForPurchase = true, MinimumQuantity = 1, MaximumQuantity = 10,
                Uri = new Uri("http://127.0.0.1/offers/offer-rp-1"), Category = new Microsoft.Store.PartnerCenter.Models.Offers.OfferCategory { Id = "cat", Name = "Office" },
                Product = new Microsoft.Store.PartnerCenter.Models.Offers.Product { Id = "prod", Name = "Office" },
                Links = new Microsoft.Store.PartnerCenter.Models.Offers.OfferLinks { LearnMore = new Microsoft.Store.PartnerCenter.Models.Link(new Uri("http://127.0.0.1/learn/offer-rp-1")) }
            });
            // Null marks success, as RpDatabase does.
            return null;
        });

        // Invoices and payment: the billing API served as the README says (.ci/serve-billing-api) on the provider's configured
        // endpoint, so that it stores the Stripe secret key encrypted with its SettingsPassphrase and reads it back. The tenant
        // pays through the provider; the Stripe stand-in declines the charge, and the invoice is left unpaid (marked failed).
        [Fact]
        public void TenantStripePaymentIsDeclinedAndTheInvoiceStaysUnpaid()
        {
            // serve("") starts the API and serve("stop") stops it. The first port is taken from
            // the provider's configured billing endpoint, so the provider reaches this served API.
            Action<string> serve = stop => PaymentsTests.ServeBillingApi(stop, new Uri(BillingRpConfiguration.BillingMainRpEndpointBaseUri).Port, 19281, "/tmp/selbelix-billing-api-rp-stripe");
            // The API is started before the try block, so the finally block stops it even if a
            // later step fails.
            serve("");
            try
            {
                // The served API's database (DefaultConnection in its Web.config), created and migrated through its own route.
                var client = HostAsConfigured();
                // A long timeout, because this route creates and migrates the served API's
                // database before it answers.
                using (var api = new HttpClient { Timeout = TimeSpan.FromMinutes(5) })
                    Assert.Contains("\"IsSuccess\":true", api.GetStringAsync(BillingRpConfiguration.BillingMainRpEndpointBaseUri + "admin/settings/UpgradeRPDB").Result);
                // That database is shared with the README's API, so the tenant is new on each run.
                var tenant = "pia-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@rp.test";
                // The invoice id is read after the first save and used both in the payment request
                // and in the final check.
                long invoiceId;
                // This is the served API's fixed database, not the RP test database used by the
                // other tests.
                using (var db = new BillingDbContext("Data Source=127.0.0.1;Initial Catalog=SelbeLixBilling;User ID=selbelix;Password=selbelix"))
                {
                    // The invoice covers the previous month and is dated as created at its end.
                    var month = db.GetCurrentMonth().AddMonths(-1);
                    var invoice = new BillingInvoiceData { SubscriptionId = SubscriptionId, SubscriptionName = "RP plan", AccountUserId = tenant, ISOCurrencySymbol = "USD", CurrencySymbol = "$",
                        InvoiceStartTime = month, InvoiceEndTime = month.AddMonths(1).AddSeconds(-1), InvoiceCreatedTime = month.AddMonths(1) };
                    db.BillingInvoices.Add(invoice);
                    // This first save assigns invoice.Id, which the line item needs.
                    db.SaveChanges();
                    // A single line item: 4 units at 2.5 each gives the amount of 10.
                    db.InvoiceLineItems.Add(new BillingInvoiceLineItemData { InvoiceId = invoice.Id, Description = "cpu-hours", Quantity = 4, UnitPrice = 2.5m, Amount = 10m, ServiceType = "compute", Provider = "vm", StartTime = month, EndTime = month.AddMonths(1).AddSeconds(-1), CreatedTime = month });
                    db.SaveChanges();
                    invoiceId = invoice.Id;
                }

                // The admin stores the Stripe keys through the provider's settings route.
                Ok(client.PutAsync(Admin + "updateStripeSettings", Json(new { StripePublishableKey = "pk_test_rp", StripeSecretKey = "sk_test_rp", StripeZeroDecimalCurrencies = "JPY" })).Result);

                // The tenant's payment route reads the caller from HttpContext, so it must be set
                // for this one request.
                System.Web.HttpContext.Current = new System.Web.HttpContext(new CallerRequest(tenant));
                try
                {
                    var request = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1/subscriptions/" + SubscriptionId + "/providers/SelbeLix.Billing/invoices/PayInvoiceViaStripe")
                    {
                        Content = Json(new SelbeLix.WAP.Billing.Common.DataContracts.StripePaymentInfoIn { InvoiceId = invoiceId, StripeTokenIn = new SelbeLix.WAP.Billing.Common.DataContracts.StripeTokenIn { Id = "tok_rp", ClientIp = "127.0.0.1", StripeCard = new SelbeLix.WAP.Billing.Common.DataContracts.StripeCardIn { Id = "card_rp" } } })
                    };
                    request.Headers.Add("x-ms-client-principal-name", tenant);
                    // The provider forwards the payment to the served API, which charges Stripe
                    // with the key it stored.
                    var response = client.SendAsync(request).Result;

                    var body = response.Content.ReadAsStringAsync().Result;
                    // The charge reached Stripe (not "The Stripe Secret API key is not configured"): the served API read back the key it stored.
                    Assert.True(response.StatusCode == HttpStatusCode.InternalServerError, body);
                    // The body carries Stripe's decline message, so the decline is passed back
                    // through the provider.
                    Assert.Contains("Your card was declined.", body);
                }
                finally { System.Web.HttpContext.Current = null; }

                // A fresh context reads the invoice after the payment attempt.
                using (var db = new BillingDbContext("Data Source=127.0.0.1;Initial Catalog=SelbeLixBilling;User ID=selbelix;Password=selbelix"))
                {
                    // A declined charge marks the invoice's payment as Failed instead of leaving
                    // it unset.
                    Assert.Equal(SelbeLix.WAP.Billing.Common.Contracts.InvoicePaymentStatusEnum.Failed, db.BillingInvoices.Single(i => i.Id == invoiceId).PaymentStatus);
                    // The key was stored encrypted, not as the admin typed it.
                    Assert.DoesNotContain(db.AppSettings.ToList(), a => a.Value == "sk_test_rp");
                }
            }
            finally { serve("stop"); }
        }

        // An approved tenant's basic profile, as the tenant's sign-up stores it.
        private static void AddTenantProfile(string userId, string firstName)
        {
            // Each call opens and disposes its own context on the RP test database.
            using (var db = RpDb())
            {
                // The country code is the first two letters of the first name, upper-cased, so
                // different callers get different codes. A first name shorter than two characters
                // throws.
                var country = db.Countries.Add(new SelbeLix.WAP.Billing.Persistence.Sql.Data.CountryData { Code = firstName.Substring(0, 2).ToUpperInvariant(), Name = "Peru" });
                // Saving first assigns country.Id, which the profile references.
                db.SaveChanges();
                // The profile is stored as Approved, with the user id also as its billing email
                // address.
                db.AddTenantProfile(new SelbeLix.WAP.Billing.Common.DataContracts.TenantBasicProfile { UserId = userId, BillingFirstName = firstName, BillingLastName = "Diaz",
                    BillingAddress1 = "Av 1", BillingCity = "Lima", BillingState = "Lima", BillingPostalCode = "15001", BillingPhoneNumber = "5110000", BillingFaxNumber = "5110001",
                    BillingEmailAddress = userId, BillingCountryId = country.Id, CurrencyCode = "USD", SignupState = TenantSignupStateEnum.Approved,
                    Created = DateTime.UtcNow, LastUpdated = DateTime.UtcNow, SignupDate = DateTime.UtcNow, CreatedBy = "Tenant", LastUpdatedBy = "Tenant" });
                db.SaveChanges();
            }
        }

        // A tenant request as the web host serves it: the request's HttpContext carries the caller's header, and the host's
        // synchronization context carries that HttpContext over the providers' awaits (with the execution context not flowed,
        // which on Mono would reset HttpContext.Current after each await).
        private static HttpResponseMessage SendAs(string caller, HttpRequestMessage request)
        {
            // The caller header is added to the request before it is sent.
            request.Headers.Add("x-ms-client-principal-name", caller);
            System.Web.HttpContext.Current = new System.Web.HttpContext(new CallerRequest(caller));
            // The synchronization context is installed before sending, so each await's
            // continuation inside the pipeline is posted through it.
            SynchronizationContext.SetSynchronizationContext(new RequestSynchronizationContext(System.Web.HttpContext.Current));
            try
            {
                // The blocking Result does not deadlock, because Post runs continuations on pool
                // threads rather than on this one. Disposing the suppression restores the flow
                // before the finally block runs.
                using (ExecutionContext.SuppressFlow()) return HostAsConfigured().SendAsync(request).Result;
            }
            finally { System.Web.HttpContext.Current = null; SynchronizationContext.SetSynchronizationContext(null); }
        }

        /// <summary>
        /// Only Post is overridden; Send keeps the base behaviour and runs the callback inline.
        /// </summary>
        private sealed class RequestSynchronizationContext : SynchronizationContext
        {
            private readonly System.Web.HttpContext context;
            public RequestSynchronizationContext(System.Web.HttpContext context) { this.context = context; }
            /// <summary>
            /// Each posted continuation runs on a pool thread, with the request context put back
            /// first.
            /// </summary>
            public override void Post(SendOrPostCallback callback, object state) => ThreadPool.QueueUserWorkItem(_ =>
            {
                // Installing itself again means awaits inside the callback also post here.
                SetSynchronizationContext(this);
                // The same request context is set on whichever pool thread runs the callback.
                System.Web.HttpContext.Current = context;
                // Flow is suppressed, so work queued by the callback does not carry this thread's
                // execution context.
                using (ExecutionContext.SuppressFlow()) callback(state);
            });
        }

        /// <summary>
        /// A minimal worker request: the application root path, the test base directory, no page or
        /// query string, and output discarded into a StringWriter.
        /// </summary>
        private sealed class CallerRequest : System.Web.Hosting.SimpleWorkerRequest
        {
            private readonly string caller;
            public CallerRequest(string caller) : base("/", AppDomain.CurrentDomain.BaseDirectory, "", "", new System.IO.StringWriter()) { this.caller = caller; }
            /// <summary>
            /// The caller's principal header is the only request header this request reports.
            /// </summary>
            public override string[][] GetUnknownRequestHeaders() => new[] { new[] { "x-ms-client-principal-name", caller } };
        }

        // The billing web API with its own WebApiConfig, in-process behind a listener on the provider's
        // configured endpoint, on the database its RP settings (the local key-value store) name.
        internal sealed class BillingApiOnLocalhost : IDisposable
        {
            /// <summary>
            /// The order of these keys must match the values array in the constructor.
            /// </summary>
            private static readonly string[] Keys = { "DatabaseServer", "DatabaseName", "DatabaseUser", "DatabasePassword" };
            private readonly HttpListener listener = new HttpListener();
            private readonly HttpClient api;

            /// <summary>
            /// The constructor points the billing API's database settings at the given database,
            /// then starts serving on a background thread.
            /// </summary>
            public BillingApiOnLocalhost(string dbName)
            {
                // Leftover keys from an earlier instance are cleared first, so each key holds
                // exactly one value.
                RemoveSettings();
                var values = new[] { "127.0.0.1", dbName, "selbelix", "selbelix" };
                // Each key at index i is paired with the value at index i.
                for (var i = 0; i < Keys.Length; i++) KeyValueDataStore.Data.Add(new KeyValueSetting(Keys[i], values[i]));
                var config = new HttpConfiguration();
                // The billing API's own routes and filters, with the assembly filter applied
                // afterwards.
                SelbeLix.WAP.Billing.Api.WebApiConfig.Register(config);
                config.Filters.Add(new SelbeLix.WAP.Common.SelbeLixExceptionHandler()); // what Register adds to the application's (global) configuration
                // What UnityWebActivator sets on the app's configuration: the Unity resolver of the controllers' [Dependency] services.
                config.DependencyResolver = (IDependencyResolver)Activator.CreateInstance(typeof(SelbeLix.WAP.Billing.Api.WebApiConfig).Assembly.GetType("SelbeLix.WAP.Billing.Api.WebApiUnityDependencyResolver"),
                    SelbeLix.WAP.Billing.Api.UnityConfig.GetConfiguredContainer().CreateChildContainer());
                // Only the billing API's assembly is scanned, so its controllers are not confused
                // with the provider's same-named ones.
                OwnControllersOnly(config, typeof(SelbeLix.WAP.Billing.Api.WebApiConfig));
                // Requests taken from the listener are passed to this in-memory server.
                api = new HttpClient(new HttpServer(config));
                // HttpListener accepts only prefixes that end in "/", so the configured endpoint
                // must end that way.
                listener.Prefixes.Add(BillingRpConfiguration.BillingMainRpEndpointBaseUri);
                listener.Start();
                // A background thread does not keep the test process alive after the tests end.
                new Thread(Serve) { IsBackground = true }.Start();
            }

            /// <summary>
            /// Requests are served one at a time: each is forwarded and fully answered before the
            /// next is taken.
            /// </summary>
            private void Serve()
            {
                while (true)
                {
                    HttpListenerContext context;
                    // GetContext throws once Dispose closes the listener, which ends this loop and
                    // the thread.
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    // The full URL from the listener is used, so the billing API's routes match
                    // the path the provider called.
                    var request = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), context.Request.Url);
                    if (context.Request.HasEntityBody)
                    {
                        // The body is forwarded with its content type only when the request has
                        // one.
                        request.Content = new StreamContent(context.Request.InputStream);
                        request.Content.Headers.TryAddWithoutValidation("Content-Type", context.Request.ContentType);
                    }
                    // The thread blocks until the billing API answers.
                    var response = api.SendAsync(request).Result;
                    // With no response content, an empty body is written.
                    var body = response.Content == null ? new byte[0] : response.Content.ReadAsByteArrayAsync().Result;
                    context.Response.StatusCode = (int)response.StatusCode;
                    // Without a content type, the header is set to null.
                    context.Response.ContentType = response.Content?.Headers.ContentType?.ToString();
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    // Closing the response sends it to the provider and frees the connection.
                    context.Response.Close();
                }
            }

            /// <summary>
            /// Only keys already present are deleted, as the store is re-read for each key.
            /// </summary>
            private static void RemoveSettings()
            {
                foreach (var key in Keys.Where(k => KeyValueDataStore.Data.Get().Any(s => s.Key == k))) KeyValueDataStore.Data.Delete(key);
            }

            public void Dispose()
            {
                // Closing the listener makes the serving thread's GetContext throw and stop.
                listener.Close();
                // The settings are removed so later code does not read this test's database.
                RemoveSettings();
            }
        }

        // ARM's certificate check with the signing certificates its metadata endpoint lists (none here):
        // a request is accepted only with one of them as its client certificate.
        private sealed class KnownCertificatesOnly : ICertificateAuthorizationProvider
        {
            /// <summary>
            /// With no thumbprints, no certificate can match.
            /// </summary>
            private readonly string[] armThumbprints = new string[0];
            public bool IsInitialized() => true;
            /// <summary>
            /// A request without a certificate is refused, as is one whose thumbprint is not
            /// listed.
            /// </summary>
            public bool IsAuthorized(IHttpRequest request) => request.ClientCertificate != null && Array.IndexOf(armThumbprints, request.ClientCertificate.Thumbprint) >= 0;
        }

        /// <summary>
        /// The resolver builds the subscription controller with its provider and repository. It
        /// returns null for every other type, which leaves Web API's default creation in place.
        /// </summary>
        private sealed class SubscriptionsResolver : IDependencyResolver
        {
            /// <summary>
            /// Returning itself as the scope is harmless, because Dispose does nothing.
            /// </summary>
            public IDependencyScope BeginScope() => this;
            public object GetService(Type serviceType) =>
                serviceType == typeof(SubscriptionsController) ? new SubscriptionsController(new SubscriptionProvider(new SubscriptionRepository())) : null;
            /// <summary>
            /// No service is resolved as a list of instances.
            /// </summary>
            public System.Collections.Generic.IEnumerable<object> GetServices(Type serviceType) => new object[0];
            public void Dispose() { }
        }
    }
}

namespace SelbeLix.Tests
{
    // On Mono, the first use of System.Web's machine key (the vConnect tests' encrypted settings) swaps the
    // configuration system for the web one, after which the test config's appSettings no longer read; the
    // provider's settings are therefore read when the test assembly loads (its configuration reader keeps them).
    internal static class ReadProviderSettingsFirst
    {
        /// <summary>
        /// Run is called when the test module loads, before any test. RunClassConstructor forces
        /// BillingRpConfiguration's static constructor to run then.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Run() => System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SelbeLix.AzureStack.Billing.RP.Web.Common.BillingRpConfiguration).TypeHandle);
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// C# recognises the module-initializer marker by this full name, so this internal declaration
    /// is enough for the attribute used on ReadProviderSettingsFirst.Run.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}
