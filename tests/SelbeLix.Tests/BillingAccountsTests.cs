using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Dispatcher;
using System.Web.Security;
using Microsoft.WindowsAzure.Server.Management;
using SelbeLix.WAP.Billing.Api;
using SelbeLix.WAP.Billing.ApiClient;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts.API;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.Billing.WAP.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Common;
using Xunit;

namespace SelbeLix.Tests
{
    // Account provisioning of a new cloud user through the billing web API's own WebApiConfig, hosted in-process.
    public class BillingAccountsTests : IClassFixture<BillingAccountsTests.MigratedDatabase>
    {
        private const string DbName = "selbelix_test_billingaccounts";
        private const string ConnectionString = "Data Source=127.0.0.1;Initial Catalog=" + DbName + ";User ID=selbelix;Password=selbelix";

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

        public BillingAccountsTests(MigratedDatabase database)
        {
            Assert.True(database.Initialized, database.Error);
        }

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

        // The web host points |DataDirectory| at the app's App_Data, where Mono's default membership provider keeps
        // aspnetdb.sqlite; here a fresh one is made from the schema the app ships.
        private static string MembershipStore()
        {
            var dir = Path.Combine(Path.GetTempPath(), "selbelix-billingaccounts-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var schema = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "programs",
                "SelbeLix.WAP.Billing.Api", "App_Data", "aspnetdb.sql"));
            using (var conn = DbProviderFactories.GetFactory("Mono.Data.Sqlite").CreateConnection())
            {
                conn.ConnectionString = "Data Source=" + Path.Combine(dir, "aspnetdb.sqlite");
                conn.Open();
                using (var cmd = conn.CreateCommand()) { cmd.CommandText = File.ReadAllText(schema); cmd.ExecuteNonQuery(); }
            }
            return dir;
        }

        [Fact]
        public async Task CreateAccount_NewCloudUser_MembershipUserWapUserAndSubscription()
        {
            using (var db = new BillingDbContext(ConnectionString))
                WAPAdminHelper.InitWAPHelper(new CoreSettings(new SettingsReader(db.GetAppSettings()))
                    { WindowsAuthSiteEndPoint = "http://127.0.0.1:30072/", WAPAdminEndpointUrl = "http://127.0.0.1:30004/", WAPAdminUserName = "admin", WAPAdminUserPassword = "admin" });
            var wap = WAPAdminHelper.GetWAPHelper().GetAdminClient();
            await wap.CreatePlanAsync(new Plan { DisplayName = "Accounts plan", ServiceQuotas = { new ServiceQuota { ServiceName = SelbeLixBillingAdminClient.RegisteredServiceName } } });
            var store = MembershipStore();
            AppDomain.CurrentDomain.SetData("DataDirectory", store);
            try
            {
                using (var client = Client())
                {
                    var account = new NewAccountDetails { EmailId = "rita@billing.test", ProviderName = "WHMCS", PlanName = "Accounts plan",
                        AdditionalInfoJson = "{\"UserId\":\"8\",\"ProductId\":\"3\",\"ProductInstanceId\":\"41\",\"IsJustAssociate\":\"false\"}" };
                    var body = await (await client.PostAsJsonAsync("api/accounts/azurepack/createaccount", account)).Content.ReadAsStringAsync();
                    Assert.True(body.Contains("\"IsSuccess\":true"), body);
                    Assert.Contains("\"SubscriptionId\":\"", body);
                }
                // The new cloud user: in the membership store and in WAP, with the plan's subscription.
                Assert.Equal("rita@billing.test", Membership.GetUser("rita@billing.test").Email);
                Assert.NotNull(await wap.GetUserAsync("rita@billing.test"));
            }
            finally
            {
                AppDomain.CurrentDomain.SetData("DataDirectory", null);
                Directory.Delete(store, true);
            }
        }
    }
}
