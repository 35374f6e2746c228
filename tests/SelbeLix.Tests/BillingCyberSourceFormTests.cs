using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Dispatcher;
using SelbeLix.Payment.CyberSource.DataContracts;
using SelbeLix.Payment.Services;
using SelbeLix.WAP.Billing.Api;
using SelbeLix.WAP.Billing.Api.Controllers;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
using SelbeLix.WAP.Common;
using Xunit;

namespace SelbeLix.Tests
{
    // The CyberSource payment form of an invoice, and the gateway's postback for it, through the billing web API's own
    // WebApiConfig hosted in-process; the connection is stored by the admin's gateway connection service (074).
    public class BillingCyberSourceFormTests : IClassFixture<BillingCyberSourceFormTests.MigratedDatabase>, IDisposable
    {
        private const string DbName = "selbelix_test_billingcybersource";
        private const string ConnectionString = "Data Source=127.0.0.1;Initial Catalog=" + DbName + ";User ID=selbelix;Password=selbelix";
        private const string SecretKey = "cybersource-secret-key";

        // A migrated database, made the app's database through the RP database settings of the local key-value store.
        public class MigratedDatabase : IDisposable
        {
            private static readonly Dictionary<string, string> Settings = new Dictionary<string, string>
                { { "DatabaseServer", "127.0.0.1" }, { "DatabaseName", DbName }, { "DatabaseUser", "selbelix" }, { "DatabasePassword", "selbelix" } };
            public readonly bool Initialized;
            public readonly string Error;

            public MigratedDatabase()
            {
                Initialized = BillingTestDatabase.Create(DbName, out Error);
                Dispose();
                foreach (var setting in Settings) KeyValueDataStore.Data.Add(new KeyValueSetting(setting.Key, setting.Value));
            }

            public void Dispose()
            {
                foreach (var key in Settings.Keys.Where(k => KeyValueDataStore.Data.Get().Any(s => s.Key == k)))
                    KeyValueDataStore.Data.Delete(key);
            }
        }

        private readonly System.Globalization.CultureInfo _culture = System.Globalization.CultureInfo.CurrentCulture;

        public BillingCyberSourceFormTests(MigratedDatabase database)
        {
            Assert.True(database.Initialized, database.Error);
            // The forms' locale is the server culture's language, which CyberSource requires (the test host runs invariant).
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("en-US");
        }

        public void Dispose() => System.Globalization.CultureInfo.CurrentCulture = _culture;

        private static HttpClient Client()
        {
            var config = new HttpConfiguration();
            WebApiConfig.Register(config);
            config.Filters.Add(new SelbeLixExceptionHandler());
            config.DependencyResolver = (System.Web.Http.Dependencies.IDependencyResolver)Activator.CreateInstance(
                typeof(WebApiConfig).Assembly.GetType("SelbeLix.WAP.Billing.Api.WebApiUnityDependencyResolver"), UnityConfig.GetConfiguredContainer().CreateChildContainer());
            config.Services.Replace(typeof(IAssembliesResolver), new ApiAssembly());
            return new HttpClient(new HttpServer(config)) { BaseAddress = new Uri("http://localhost/") };
        }

        private class ApiAssembly : IAssembliesResolver
        {
            public ICollection<Assembly> GetAssemblies() => new[] { typeof(WebApiConfig).Assembly };
        }

        private static BillingDbContext Db() => new BillingDbContext(ConnectionString);

        private static async Task<string> Body(HttpResponseMessage response)
        {
            var body = await response.Content.ReadAsStringAsync();
            Assert.True(response.IsSuccessStatusCode, response.StatusCode + ": " + body);
            return body;
        }

        // The signature CyberSource computes: HMAC-SHA256 under the secret key of "name=value" of each signed field, Base64.
        private static string Sign(IDictionary<string, string> fields)
        {
            var data = string.Join(",", fields["signed_field_names"].Split(',').Select(name => name + "=" + fields[name]));
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(SecretKey)))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(data)));
        }

        // A form's fields as the API hands them on: its wizard's one step (DynamicUIHelper.ConvertToGenericWizard).
        private static Dictionary<string, string> Fields(Payment.Contracts.Definitions.FormDefinition form) =>
            form.ConvertToGenericWizard().Steps.Single().Fields.ToDictionary(f => f.Name, f => (string)f.Value);

        // What the gateway posts back after the form: the request's fields echoed as req_*, its own answer, all signed.
        private static Dictionary<string, string> Postback(Dictionary<string, string> form, Dictionary<string, string> answer)
        {
            var reply = form.Where(f => f.Key != "signature" && f.Key != "signed_field_names").ToDictionary(f => "req_" + f.Key, f => f.Value);
            foreach (var value in answer) reply[value.Key] = value.Value;
            reply["signed_field_names"] = string.Join(",", reply.Keys.Concat(new[] { "signed_field_names" }));
            reply["signature"] = Sign(reply);
            return reply;
        }

        private static Dictionary<string, string> Accepted(string token) => new Dictionary<string, string>
        {
            { "decision", "ACCEPT" }, { "reason_code", "100" }, { "message", "Request was processed successfully." }, { "transaction_id", "5000000000000000000001" },
            { "request_token", "token-" + token }, { "payment_token", token }, { "signed_date_time", DateTime.UtcNow.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'") },
            { "req_card_number", "xxxxxxxxxxxx1111" }, { "req_card_type", "001" }, { "req_card_expiry_date", "12-2030" }, { "req_payment_method", "card" }
        };

        // Given (the gateway plug-in is put in bin/PaymentGateways by the tests' build): the admin's CyberSource connection, a tenant with a
        // basic profile and (through the gateway's accepted profile postback) a payment profile, and an invoice.
        private static async Task<(HttpClient client, long invoiceId)> TenantWithInvoice(string userId, string token)
        {
            var factory = new CABillingRepoFactory(PersistenceFactoryForBillingAgent.GetDatabaseSettingFromConnectionString(ConnectionString));
            using (var db = Db())
                if (!db.PaymentGatewayConnections.Any(c => c.Name == "CyberSource"))
                    new AdminPaymentGatewayConnectionService(factory).CreatePaymentGatewayConnection(typeof(CyberSourcePaymentGatewayConnection).FullName, new Dictionary<string, string>
                    {
                        { "Name", "CyberSource" }, { "PaymentGatewayImplTypeName", typeof(CyberSourcePaymentGatewayConnection).FullName },
                        { "PaymentGatewayAssemblyPath", typeof(CyberSourcePaymentGatewayConnection).Assembly.Location }, { "CreatedBy", "admin" }, { "LastUpdatedBy", "admin" },
                        { "OrganizationId", "org-selbelix" }, { "MerchantId", "merchant-selbelix" }, { "MerchantProfileId", "PROFILE-1" },
                        { "AccessKey", "cybersource-access-key" }, { "SecurityKey", SecretKey }, { "OneClickPayEndpointUrl", "http://127.0.0.1/pay" },
                        { "CreateProfileEndpointUrl", "http://127.0.0.1/token/create" }, { "UpdateProfileEndpointUrl", "http://127.0.0.1/token/update" }
                    });

            long countryId, invoiceId;
            using (var db = Db())
            {
                // The country of the billing address (this database has none).
                if (!db.Countries.Any(c => c.Code == "US")) { db.AddCountry(new CountryData { Code = "US", Name = "United States" }); db.SaveChanges(); }
                countryId = db.Countries.Single(c => c.Code == "US").Id;
                var invoice = new BillingInvoiceData
                {
                    SubscriptionId = "sub-" + userId, AccountUserId = userId, InvoiceStartTime = new DateTime(2026, 9, 1), InvoiceEndTime = new DateTime(2026, 10, 1),
                    InvoiceCreatedTime = new DateTime(2026, 10, 1), ISOCurrencySymbol = "USD", CurrencySymbol = "$",
                    LineItems = new List<BillingInvoiceLineItemData> { new BillingInvoiceLineItemData { Description = "Disk GB", Quantity = 10, UnitPrice = 0.5m, Amount = 5m } }
                };
                db.AddInvoiceLineItems(invoice);
                db.SaveChanges();
                invoiceId = db.BillingInvoices.Single(i => i.AccountUserId == userId).Id;
            }

            var client = Client();
            var tenant = "subscriptions/sub-" + userId + "/";
            await Body(await client.PostAsJsonAsync(tenant + "UserProfile/CreateUserProfile?userId=" + userId, new TenantBasicProfileIn
            {
                BillingFirstName = "Robin", BillingLastName = "Payer", BillingAddress1 = "1 Main St", BillingCity = "Springfield", BillingState = "IL",
                BillingPostalCode = "62701", BillingCountryId = countryId, BillingPhoneNumber = "5550100", BillingFaxNumber = "5550101", BillingEmailAddress = userId, CurrencyCode = "USD"
            }));
            // What Payments/GetPaymentProfileCreateDefinition computes before it renders the form's Razor template (which
            // needs the ASP.NET host: in-process MVC finds no view): the gateway's profile form, its request logged.
            var profileForm = Fields(new TenantPaymentProfileService(factory).GetTenantPaymentProfileCreateDefinition(Customer(userId), "CyberSource", ConnectionId(), "USD", "127.0.0.1"));
            var created = await Body(await client.PostAsJsonAsync(tenant + "Payments/OnCreateTenantPaymentProfile",
                new TenantPaymentProfileCreatePostBack { UserId = userId, Params = Postback(profileForm, Accepted(token)) }));
            Assert.True(created.Contains("\"IsSuccess\":true"), created);
            return (client, invoiceId);
        }

        private static long ConnectionId()
        {
            using (var db = Db()) return db.PaymentGatewayConnections.Single(c => c.Name == "CyberSource").Id;
        }

        private static Payment.Contracts.DataContracts.CustomerProfile Customer(string userId)
        {
            using (var db = Db()) return PaymentsControllerHelper.MapToCustomerProfile(db.GetTenantProfileByUserId(userId));
        }

        // What Payments/GetTenantPaymentDefinition computes before it renders the form (PaymentsControllerHelper): the
        // CyberSource sale form of the invoice for the tenant's payment profile, its request logged.
        private static Dictionary<string, string> PaymentForm(string userId, long invoiceId)
        {
            var factory = new CABillingRepoFactory(PersistenceFactoryForBillingAgent.GetDatabaseSettingFromConnectionString(ConnectionString));
            using (var db = Db())
            {
                var invoice = InvoiceMapper.MapToCustomerInvoice(new BillingInvoicesRepository(db).GetBillingInvoice(invoiceId));
                var profileId = db.GetTenantPaymentProfileByBasicProfileId(db.GetTenantProfileByUserId(userId).Id).Id;
                return Fields(new TenantPaymentService(factory, factory).GetTenantPaymentDefinition(invoice, Customer(userId), "CyberSource", ConnectionId(), profileId,
                    "<PAYMENT_TOKEN_PLACEHOLDER>", "127.0.0.1", userId, "Tenant"));
            }
        }

        [Fact]
        public async Task PaymentForm_SignedWithTheStoredSecret_ForTheInvoicesAmount()
        {
            var (client, invoiceId) = await TenantWithInvoice("form@cybersource.test", "7000000000000000000001");
            using (client)
            {
                var form = PaymentForm("form@cybersource.test", invoiceId);
                Assert.Equal("sale", form["transaction_type"]);
                Assert.Equal(invoiceId.ToString(), form["reference_number"]);
                Assert.Equal("5", decimal.Parse(form["amount"], System.Globalization.CultureInfo.InvariantCulture).ToString("0.##"));
                Assert.Equal("USD", form["currency"]);
                Assert.Equal("7000000000000000000001", form["payment_token"]);
                Assert.Equal("cybersource-access-key", form["access_key"]);
                Assert.Equal(Sign(form), form["signature"]);
            }
        }

        [Fact]
        public async Task Postback_AcceptedSaleWithAValidSignature_SettlesTheInvoice()
        {
            var (client, invoiceId) = await TenantWithInvoice("paid@cybersource.test", "7000000000000000000002");
            using (client)
            {
                var form = PaymentForm("paid@cybersource.test", invoiceId);
                var answer = Accepted(form["payment_token"]);
                answer["auth_amount"] = form["amount"];
                var paid = await Body(await client.PostAsJsonAsync("subscriptions/sub-paid@cybersource.test/Payments/PostPayment",
                    new TenantPaymentProfileCreatePostBack { UserId = "paid@cybersource.test", Params = Postback(form, answer) }));
                Assert.True(paid.Contains("\"IsSuccess\":true"), paid);
                using (var db = Db()) Assert.Equal(InvoicePaymentStatusEnum.Settled, db.BillingInvoices.Single(i => i.Id == invoiceId).PaymentStatus);
            }
        }
    }
}
