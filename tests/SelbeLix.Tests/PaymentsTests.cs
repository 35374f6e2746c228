using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using Microsoft.CSharp;
using SelbeLix.Payment.Contracts.Definitions;
using SelbeLix.Payment.CyberSource.DataContracts;
using SelbeLix.Payment.CyberSource.Helpers;
using SelbeLix.Payment.Services;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SelbeLix.Tests
{
    // Payments: CyberSource form signing and postback check, gateway plug-in scan.
    public class PaymentsTests
    {
        [Fact]
        public void CyberSource_SignedFormVerifies_AndATamperedFieldIsRefused()
        {
            var request = new CyberSourceProfileCreateRequest
            {
                AccessKey = "access",
                MerchantProfileId = "profile",
                TransactionUniqueId = Guid.NewGuid().ToString(),
                SignedFieldNames = "access_key,profile_id,transaction_uuid,signed_field_names,unsigned_field_names,signed_date_time,locale,transaction_type,reference_number,amount,currency,bill_to_forename,bill_to_email",
                UnSignedFieldNames = string.Empty,
                SignedDateTime = "2026-12-13T14:00:00Z",
                Locale = "en",
                TransactionType = "create_payment_token",
                ReferenceNumber = "42",
                Amount = "0",
                Currency = "USD",
                BillingFirstName = "Ada",
                BillingEmailAddress = "ada@example.test"
            };
            var fields = FieldDefinition.GetFieldDefinitionsForDisplay(typeof(CyberSourceProfileCreateRequest), request, null);
            CybersourceSignatureHelper.SignFieldNames(fields, "secret-key");

            // What the gateway posts back: the same fields with the signature.
            var posted = fields.ToDictionary(f => f.Name, f => f.DefaultValue);
            Assert.False(string.IsNullOrEmpty(posted["signature"]));
            Assert.True(CyberSourceValidationHelpers.IsResponseSignatureMatching(posted, "secret-key", "test", "response"));
            Assert.False(CyberSourceValidationHelpers.IsResponseSignatureMatching(posted, "other-key", "test", "response"));

            posted["amount"] = "100";
            Assert.False(CyberSourceValidationHelpers.IsResponseSignatureMatching(posted, "secret-key", "test", "response"));
        }

        // A gateway plug-in in the web app's bin/PaymentGateways. The payment services scan that folder once per
        // process, so every test that reaches them puts the plug-in there first (true when it compiled).
        internal static readonly Lazy<bool> AcmePlugIn = new Lazy<bool>(() =>
        {
            var folder = Path.Combine(AdminTenantServiceBase.WebAppBinPath, "PaymentGateways");
            Directory.CreateDirectory(folder);
            var source = "[SelbeLix.Payment.Contracts.Attributes.PaymentGateway] " +
                         "public class AcmePaymentGatewayConnection : SelbeLix.Payment.Contracts.DataContracts.PaymentGatewayConnection { }";
            var options = new CompilerParameters { OutputAssembly = Path.Combine(folder, "Acme.PaymentGateway.dll") };
            options.ReferencedAssemblies.Add("System.dll");
            options.ReferencedAssemblies.Add(typeof(AdminTenantServiceBase).Assembly.Location);
            return !new CSharpCodeProvider().CompileAssemblyFromSource(options, source).Errors.HasErrors;
        });

        [Fact]
        public void PaymentGatewayScan_FindsThePlugInInBinPaymentGateways()
        {
            Assert.True(AcmePlugIn.Value);

            new AdminPaymentGatewayConnectionService(null);

            var acme = AdminTenantServiceBase.GetPaymentGatewayType("acme");
            Assert.NotNull(acme);
            Assert.Equal("AcmePaymentGatewayConnection", acme.Type.Name);
        }

        // The billing web API served as the README says (.ci/serve-billing-api: fastcgi-mono-server4 behind nginx): its payment
        // services find the CyberSource plug-in that the API's build puts in bin/PaymentGateways, and offer it to the tenant.
        [Fact]
        public void ServedBillingApi_OffersTheCyberSourceGatewayFromItsPlugInFolder()
        {
            ServeBillingApi("", 18481, 19481, "/tmp/selbelix-billing-api-payments");
            try
            {
                using (var client = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromMinutes(2) })
                    Assert.Contains("{\"DisplayName\":\"CyberSource\",\"Value\":\"SelbeLix.Payment.CyberSource.DataContracts.CyberSourceTenantPaymentProfile\"}",
                        client.GetStringAsync("http://127.0.0.1:18481/subscriptions/sub-pay/Payments/GetSupportedGateways?userId=tess@example.test").Result);
            }
            finally { ServeBillingApi("stop", 18481, 19481, "/tmp/selbelix-billing-api-payments"); }
        }

        // Starts (or with "stop" stops) the served billing API on the given ports, from this worktree's built app
        // (with the WAP stand-in's store file, when one is given).
        internal static void ServeBillingApi(string stop, int port, int fcgiPort, string runDir, string wapStore = null)
        {
            var root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", ".."));
            var start = new System.Diagnostics.ProcessStartInfo("bash", ".ci/serve-billing-api " + stop) { WorkingDirectory = root, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            start.EnvironmentVariables["NO_BUILD"] = "1";
            start.EnvironmentVariables["PORT"] = port.ToString();
            start.EnvironmentVariables["FCGI_PORT"] = fcgiPort.ToString();
            start.EnvironmentVariables["RUN_DIR"] = runDir;
            if (wapStore != null) start.EnvironmentVariables["WAP_STANDIN_STORE"] = wapStore;
            using (var process = System.Diagnostics.Process.Start(start))
            {
                var errors = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(300000) && process.ExitCode == 0, output + errors.Result);
            }
        }
    }
}

namespace SelbeLix.Tests
{
    using System.Data.Common;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using EntityFramework.PostgreSQL;
    using SelbeLix.WAP.Billing.Common.WHMCS.Mappings;

    // WHMCS: identity mappings between our ids and WHMCS ids, kept per mapping type.
    public class WhmcsMappingTests
    {
        // The mapping context is named after its manager; here it lands in this class's own database.
        private class TestDatabaseFactory : IDbConnectionFactory
        {
            public DbConnection CreateConnection(string nameOrConnectionString)
            {
                return new PgConnectionFactory("Data Source=127.0.0.1;User ID=selbelix;Password=selbelix")
                    .CreateConnection("selbelix_test_whmcs");
            }
        }

        [Fact]
        public void IdentityMappings_AreStoredAndFoundByIdPerMappingType()
        {
            try { DbConfiguration.SetConfiguration(new PgDbConfiguration()); } catch (InvalidOperationException) { }
#pragma warning disable 618
            var previousFactory = Database.DefaultConnectionFactory;
            Database.DefaultConnectionFactory = new TestDatabaseFactory();
#pragma warning restore 618
            try
            {
            using (var db = new IdentityMappingManager.MappingDbContext())
            {
                if (db.Database.Exists()) db.Database.Delete();
                db.Database.Create();
            }

            var manager = new IdentityMappingManager();
            manager.SetMapping(new UserIdentityMapping("ada@example.test") { ExternalId = "17" }).Wait();
            manager.SetMapping(new PlanIdentityMapping("plan-1") { ExternalId = "5" }).Wait();

            Assert.Equal("17", manager.GetMapping<UserIdentityMapping>("ada@example.test").Result.ExternalId);
            Assert.Null(manager.GetMapping<PlanIdentityMapping>("ada@example.test").Result);
            Assert.Single(manager.GetMappings<PlanIdentityMapping>(m => m.ExternalId == "5").Result);
            }
#pragma warning disable 618
            finally { Database.DefaultConnectionFactory = previousFactory; }
#pragma warning restore 618
        }
    }
}
