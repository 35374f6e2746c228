/*
 * Drives the billing admin extension's controller end to end. A background HttpListener thread
 * takes each request the extension's admin client sends and rewrites its services/<name>/ path to
 * admin/. It relays the request to the billing web API, hosted in memory on an HttpServer, and
 * copies the status, content type and body back. The API reads its database from keys in the local
 * key-value store, so those keys are set before any request and removed at the end. The
 * controller's list and add calls then return the API's data and errors to the test, as the portal
 * would receive them.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using Newtonsoft.Json;
using SelbeLix.WAP.Billing.AdminExtension;
using SelbeLix.WAP.Billing.AdminExtension.Controllers;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Common;
using Xunit;

namespace SelbeLix.Tests
{
    // The WAP billing admin extension: its controller's actions through the admin client, reaching the
    // billing web API (its own WebApiConfig in-process) where the WAP admin API would forward the
    // registered service's path (services/<name>/... to the API's admin/... routes).
    public class BillingAdminExtensionTests
    {
        /// <summary>
        /// The database this class creates; the DatabaseName key written below points the API at
        /// it.
        /// </summary>
        private const string DbName = "selbelix_test_billingadminext";
        /// <summary>
        /// Names of the API's database settings, matched by position with the values array in the
        /// test.
        /// </summary>
        private static readonly string[] Keys = { "DatabaseServer", "DatabaseName", "DatabaseUser", "DatabasePassword" };

        // On Mono the test config's appSettings may stop reading once System.Web's machine key is used (see
        // AzureStackRpTests): the extension's client factory reads its admin API address when the assembly loads.
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void ReadPortalSettingsFirst() => System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(ClientFactory).TypeHandle);

        [Fact]
        public async Task PricingProfiles_ListedThroughThePortal_AndANewOneRefusedWithoutLicence()
        {
            // Create reports a failure through its out message, which becomes the assertion's
            // text.
            Assert.True(BillingTestDatabase.Create(DbName, out var error), error);
            // Keys left over from an earlier run that stopped before the final cleanup are deleted
            // first, so the adds below never meet a key that is already there.
            foreach (var key in Keys.Where(k => KeyValueDataStore.Data.Get().Any(s => s.Key == k))) KeyValueDataStore.Data.Delete(key);
            var values = new[] { "127.0.0.1", DbName, "selbelix", "selbelix" };
            for (var i = 0; i < Keys.Length; i++) KeyValueDataStore.Data.Add(new KeyValueSetting(Keys[i], values[i]));
            var config = new HttpConfiguration();
            SelbeLix.WAP.Billing.Api.WebApiConfig.Register(config);
            // What Register adds to the application's (global) configuration.
            config.Filters.Add(new SelbeLixExceptionHandler());
            // Only the API's assembly is searched for controllers, so same-named controllers from
            // other assemblies loaded in the test process are not picked.
            config.Services.Replace(typeof(System.Web.Http.Dispatcher.IAssembliesResolver), new OneAssembly(typeof(SelbeLix.WAP.Billing.Api.WebApiConfig).Assembly));
            var servicePath = "/services/" + SelbeLix.WAP.Billing.ApiClient.SelbeLixBillingAdminClient.RegisteredServiceName + "/";
            using (var api = new HttpClient(new HttpServer(config)))
            using (var listener = new HttpListener())
            {
                // The prefix must be the address the extension's admin client sends to; otherwise
                // its requests never reach this relay.
                listener.Prefixes.Add("http://127.0.0.1:18291/");
                listener.Start();
                // The loop serves one request at a time and returns when GetContext throws, which
                // happens once the using block disposes the listener; IsBackground keeps the
                // thread from holding the process open.
                new Thread(() =>
                {
                    while (true)
                    {
                        HttpListenerContext context;
                        try { context = listener.GetContext(); } catch (Exception) { return; }
                        // For example …/services/<name>/PricingProfile/ListPricingProfile becomes
                        // …/admin/PricingProfile/ListPricingProfile, the route the API serves.
                        var url = context.Request.Url.AbsoluteUri.Replace(servicePath, "/admin/");
                        var request = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), url);
                        if (context.Request.HasEntityBody)
                        {
                            request.Content = new StreamContent(context.Request.InputStream);
                            // The client's content type is copied without validation so the API's
                            // formatters read the JSON body exactly as it was sent.
                            request.Content.Headers.TryAddWithoutValidation("Content-Type", context.Request.ContentType);
                        }
                        var response = api.SendAsync(request).Result;
                        // A response without content is relayed as an empty body.
                        var body = response.Content == null ? new byte[0] : response.Content.ReadAsByteArrayAsync().Result;
                        context.Response.StatusCode = (int)response.StatusCode;
                        context.Response.ContentType = response.Content?.Headers.ContentType?.ToString();
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }) { IsBackground = true }.Start();

                var controller = new SelbeLixBillingAdminController();
                using (var db = new BillingDbContext("Data Source=127.0.0.1;Initial Catalog=" + DbName + ";User ID=selbelix;Password=selbelix"))
                {
                    db.Add(new PricingProfileData { ProfileName = "portal-gold", ISOCurrencySymbol = "EUR", CurrencySymbol = "E", Region = "default" });
                    db.SaveChanges();
                }
                // The list travels through the relay from the API; serialising its Data lets the
                // test match JSON text for both the row added above and the migrated default
                // profile.
                var listed = JsonConvert.SerializeObject((await controller.ListPricingProfile()).Data);
                Assert.Contains("\"ProfileName\":\"portal-gold\"", listed);
                Assert.Contains("\"ProfileName\":\"default\"", listed);

                // A new profile is refused by the licence check (no licence is activated); the portal shows the error.
                var refused = await Assert.ThrowsAsync<System.Web.HttpException>(() => controller.AddPricingProfile(new PricingProfileIn { ProfileName = "portal-silver", ISOCurrencySymbol = "EUR", Region = "default" }));
                Assert.Contains("No valid license for Core", refused.Message);
            }
            foreach (var key in Keys) KeyValueDataStore.Data.Delete(key);
        }

        private sealed class OneAssembly : System.Web.Http.Dispatcher.IAssembliesResolver
        {
            private readonly System.Reflection.Assembly assembly;
            public OneAssembly(System.Reflection.Assembly assembly) { this.assembly = assembly; }
            public System.Collections.Generic.ICollection<System.Reflection.Assembly> GetAssemblies() => new[] { assembly };
        }
    }
}
