using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using SelbeLix.AzureStack.Billing.RP.Web.ErrorHandling;
using SelbeLix.WAP.Billing.Persistence.Sql;
using Xunit;

namespace SelbeLix.Tests
{
    // The Azure Stack billing resource provider's gallery publishing of CSP offers (AdminCspController,
    // CspOfferGalleryItemsPublisher): with CSP set up in the billing API and an offer in the Partner Center stand-in,
    // the admin's publish request packages the offer from the web app's template and runs its publishing script, which
    // adds each package, served from the web app's folder, to the gallery of the admin ARM endpoint (the ARM stand-in).
    public class AzureStackGalleryTests
    {
        private const string DatabaseName = "selbelix_test_azurestack_gallery";
        private const string AppId = "app-rp-gallery";
        private const string PublishUrl = "http://127.0.0.1/subscriptions/7b2d0a3c-1e55-4e8a-9c1f-2f1a5e6d4b21/providers/SelbeLix.Billing.Admin/locations/local/csp/publishToGallery";

        // The provider's web app folder, as .ci/serve-azurestack-rp serves it: its template, script and the packages written beside them.
        private static readonly string AppRoot = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "programs", "SelbeLix.AzureStack.Billing.RP.Web")) + "/";

        private static readonly Lazy<string> Database = new Lazy<string>(() =>
        {
            string error;
            if (!BillingTestDatabase.Create(DatabaseName, out error)) return error ?? "not initialized";
            using (var db = new BillingDbContext("Data Source=127.0.0.1;Initial Catalog=" + DatabaseName + ";User ID=selbelix;Password=selbelix"))
            {
                foreach (var setting in new System.Collections.Generic.Dictionary<string, string> { { "AuthenticationAuthorityEndpoint", "http://127.0.0.1:30091/" }, { "AuthenticationApplicationId", AppId },
                    { "ApplicationSecret", "secret" }, { "Domain", "partner.gallery.test" }, { "DefaultAuthenticationType", "App" }, { "Market", "US" } })
                    db.AddOrUpdateAppSetting(new SelbeLix.WAP.Billing.Common.DataContracts.AppSettingInfo { Group = "Csp", Key = setting.Key, Value = setting.Value, LastUpdatedTime = DateTime.UtcNow });
                db.SaveChanges();
            }
            Microsoft.Store.PartnerCenter.PartnerAccount.For(AppId).AddOffer("US", new Microsoft.Store.PartnerCenter.Models.Offers.Offer
            {
                Id = "offer-gal-1", Name = "Office Gallery", Description = "Mail and documents", Country = "US", IsAvailableForPurchase = true, MinimumQuantity = 1, MaximumQuantity = 10,
                Uri = new Uri("http://127.0.0.1/offers/offer-gal-1"), Category = new Microsoft.Store.PartnerCenter.Models.Offers.OfferCategory { Id = "cat-office", Name = "Office" },
                Product = new Microsoft.Store.PartnerCenter.Models.Offers.Product { Id = "prod-o365", Name = "Office" },
                Links = new Microsoft.Store.PartnerCenter.Models.Offers.OfferLinks { LearnMore = new Microsoft.Store.PartnerCenter.Models.Link(new Uri("http://127.0.0.1/learn/offer-gal-1")) }
            });
            return null;
        });

        // The admin's publish request through the provider's own configuration, the billing API served in-process on its
        // configured endpoint, in the web app's folder (what the web host sets as the application's path).
        private static HttpResponseMessage Publish(string offerId)
        {
            Assert.Null(Database.Value);
            var config = new HttpConfiguration();
            SelbeLix.AzureStack.Billing.RP.Web.WebApiConfig.Register(config, new TraceLogger());
            config.Services.Replace(typeof(System.Web.Http.Dispatcher.IAssembliesResolver), new ProviderAssembly());
            config.EnsureInitialized();
            using (new AzureStackRpTests.BillingApiOnLocalhost(DatabaseName))
            using (new AppFolderOnRpEndpoint())
            {
                AppDomain.CurrentDomain.SetData(".appPath", AppRoot);
                try
                {
                    return new HttpClient(new HttpServer(config)).PostAsync(PublishUrl, new StringContent("{\"CspOfferIds\":[\"" + offerId + "\"]}", Encoding.UTF8, "application/json")).Result;
                }
                finally { AppDomain.CurrentDomain.SetData(".appPath", null); }
            }
        }

        // The admin ARM endpoint the provider's settings name, listing the admin's subscription (the one the publish request comes through).
        private static AzureResourceManager.UsageApiStandIn AdminArm()
        {
            var arm = new AzureResourceManager.UsageApiStandIn(SelbeLix.AzureStack.Billing.RP.Web.Common.BillingRpConfiguration.AdminArmEndpoint);
            arm.AddSubscription("7b2d0a3c-1e55-4e8a-9c1f-2f1a5e6d4b21", "Default Provider Subscription");
            return arm;
        }

        // What the web host does beside the provider's routes: serves the web app's files (its gallery packages) on the provider's endpoint.
        private sealed class AppFolderOnRpEndpoint : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();

            public AppFolderOnRpEndpoint()
            {
                listener.Prefixes.Add(SelbeLix.AzureStack.Billing.RP.Web.Common.BillingRpConfiguration.BillingMasRpEndpointUri);
                listener.Start();
                new System.Threading.Thread(() =>
                {
                    while (true)
                    {
                        HttpListenerContext context;
                        try { context = listener.GetContext(); } catch (Exception) { return; }
                        var file = Path.Combine(AppRoot, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/'));
                        if (File.Exists(file)) using (var content = File.OpenRead(file)) content.CopyTo(context.Response.OutputStream);
                        else context.Response.StatusCode = 404;
                        context.Response.Close();
                    }
                }) { IsBackground = true }.Start();
            }

            public void Dispose() => listener.Close();
        }

        private sealed class ProviderAssembly : System.Web.Http.Dispatcher.IAssembliesResolver
        {
            public System.Collections.Generic.ICollection<System.Reflection.Assembly> GetAssemblies() => new[] { typeof(SelbeLix.AzureStack.Billing.RP.Web.WebApiConfig).Assembly };
        }

        private static string Entry(ZipArchive package, string name)
        {
            using (var reader = new StreamReader(package.GetEntry(name).Open())) return reader.ReadToEnd();
        }

        // The script signs in to the admin ARM endpoint and adds the offer's package, fetched by the gallery from the provider's
        // endpoint, to its gallery: the provider answers the script's success.
        [Fact]
        public void PublishingAnOfferAddsItsPackageToTheGallery()
        {
            var logged = System.Management.Automation.ScriptLog.Entries.Count;
            using (var arm = AdminArm())
            {
                var response = Publish("offer-gal-1");

                var body = response.Content.ReadAsStringAsync().Result;
                Assert.True(response.StatusCode == HttpStatusCode.OK, body);
                Assert.Contains("\"IsSuccess\":true", body);
                Assert.Contains("Published SelbeLix.CspOffer-offer-gal-1-OfficeGallery.1.0.0.azpkg", body);
                using (var package = new ZipArchive(new MemoryStream(arm.GalleryPackages["SelbeLix.CspOffer-offer-gal-1-OfficeGallery.1.0.0"])))
                {
                    Assert.Contains("CspOffer-offer-gal-1-OfficeGallery", Entry(package, "Manifest.json"));
                    Assert.Equal("{\"displayName\":\"Office Gallery\",\"description\":\"Mail and documents\"}", Entry(package, "Strings/resources.resjson"));
                    Assert.Contains("\"initialData\": {\"tenantId\":\"offer-gal-1\",\"tenantName\":\"Office Gallery\",\"offerCategoryName\":\"Office\",\"offerCategoryId\":\"cat-office\",\"productId\":\"prod-o365\"}", Entry(package, "UIDefinition.json"));
                }
            }
            var script = System.Management.Automation.ScriptLog.Entries.Skip(logged).ToList();
            Assert.Equal("localhost: cd -Path " + AppRoot + "Powershell", script[0]);
            Assert.StartsWith("localhost: " + AppRoot + "Powershell\\Publish-GalleryPackages.ps1 -galleryPackagesRootPath " + AppRoot + "Gallery\\Packages -DeploymentId ", script[1]);
            Assert.EndsWith(" -AadTenantDirectoryName azs.selbelix.test -azUserName gallery-admin@azs.selbelix.test -azPassword gallery-secret -AdminArmEndpoint http://127.0.0.1:18711/"
                + " -PortalEndpointSuffix local.azurestack.external -CABillingRpEndpoint http://127.0.0.1:18712/", script[1]);
        }

        // An id that no listed offer has is dropped: nothing is packaged, and the script, run on the missing package folder, publishes nothing.
        [Fact]
        public void PublishingAnUnknownOfferPackagesNothing()
        {
            var logged = System.Management.Automation.ScriptLog.Entries.Count;
            using (var arm = AdminArm())
            {
                var response = Publish("offer-none");

                Assert.True(response.StatusCode == HttpStatusCode.OK, response.Content.ReadAsStringAsync().Result);
                Assert.Empty(arm.GalleryPackages);
            }
            Assert.False(Directory.Exists(Path.Combine(AppRoot, "Gallery", "Packages")));
            Assert.Contains(System.Management.Automation.ScriptLog.Entries.Skip(logged), e => e.Contains("Publish-GalleryPackages.ps1 -galleryPackagesRootPath " + AppRoot + "Gallery\\Packages"));
        }
    }
}
