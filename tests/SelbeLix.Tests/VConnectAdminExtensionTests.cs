/*
 * Tests ResourceProviderHelper's register, read and update flow for the vConnect resource
 * provider. An HttpListener on a fixed loopback port receives the helper's calls. A background
 * thread rewrites each path from services/selbelix-vconnect to admin, forwards the request to an
 * in-process Web API pipeline, and copies back only the status code. So registration and updates
 * succeed only when the settings path routes to AdminSettingsController, and a wrong path gives a
 * 404.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using SelbeLix.WAP.VConnect.AdminExtension.Controllers;
using SelbeLix.WAP.VConnect.AdminExtension.Models;
using Xunit;

namespace SelbeLix.Tests
{
    // The WAP vConnect admin extension's helpers: the resource provider registered in the WAP stand-in after
    // WAP's check of the vConnect API's admin settings (AdminSettingsController in-process, where the WAP admin API
    // forwards services/selbelix-vconnect/... to the API's admin/... routes; the app's routes are hidden, so the
    // pipeline gets a plain admin/settings route), then its endpoint updated; a missing password refused.
    public class VConnectAdminExtensionTests
    {
        // The admin API address is read when the types initialize (see BillingAdminExtensionTests).
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void ReadPortalSettingsFirst()
        {
            // A module initializer runs when the test module loads, so both static constructors
            // run before any test. Whatever settings they read are fixed from then on.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(VConnectAdminExtensionController).TypeHandle);
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SelbeLix.WAP.VConnect.AdminExtension.ClientFactory).TypeHandle);
        }

        [Fact]
        public async Task ResourceProvider_RegisteredAndUpdated_AfterTheAdminSettingsAnswer()
        {
            var config = new HttpConfiguration();
            // Only the assembly named in AppAssembly is searched for controllers.
            config.Services.Replace(typeof(System.Web.Http.Dispatcher.IAssembliesResolver), new AppAssembly());
            // The only route is admin/settings, so any other forwarded path, such as nosettings,
            // answers 404.
            config.Routes.MapHttpRoute("test", "admin/settings", new { controller = "AdminSettings" });
            using (var api = new HttpClient(new HttpServer(config)))
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:18291/");
                listener.Start();
                // The thread serves requests one at a time until the listener is disposed at the
                // end of the using block. GetContext then throws, and the thread returns;
                // IsBackground keeps it from holding the process open.
                new Thread(() =>
                {
                    while (true)
                    {
                        HttpListenerContext context;
                        try { context = listener.GetContext(); } catch (Exception) { return; }
                        var url = context.Request.Url.AbsoluteUri.Replace("/services/selbelix-vconnect/", "/admin/");
                        var response = api.SendAsync(new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), url)).Result;
                        context.Response.StatusCode = (int)response.StatusCode;
                        context.Response.Close();
                    }
                }) { IsBackground = true }.Start();

                var helper = new ResourceProviderHelper();
                Assert.False((await helper.GetRPEndpointSettings()).IsResourceProviderRegistered);

                // The model has no password, so registration is refused with an ArgumentException
                // before any call.
                var refused = await Assert.ThrowsAsync<ArgumentException>(() => helper.InternalRegisterRP(
                    new EndpointModel { EndpointAddress = "http://127.0.0.1:18050", Username = "selbelixadmin" }, "services/selbelix-vconnect/settings"));
                Assert.StartsWith("One or more required value is empty", refused.Message);

                await helper.InternalRegisterRP(new EndpointModel { EndpointAddress = "http://127.0.0.1:18050/admin", Username = "selbelixadmin", Password = "selbelix-admin" },
                    "services/selbelix-vconnect/settings");
                var registered = await helper.GetRPEndpointSettings();
                Assert.True(registered.IsResourceProviderRegistered);
                // The address was registered with a trailing /admin and reads back without it.
                Assert.Equal("http://127.0.0.1:18050", registered.EndpointAddress);
                // The stored password is not returned when the settings are read.
                Assert.Null(registered.Password);

                await helper.InternalUpdateRPEndpoint(new EndpointModel { EndpointAddress = "http://127.0.0.1:18051", Username = "selbelixadmin", Password = "selbelix-admin" },
                    "services/selbelix-vconnect/settings");
                Assert.Equal("http://127.0.0.1:18051", (await helper.GetRPEndpointSettings()).EndpointAddress);

                // WAP's check of a wrong settings path answers 404: the registration keeps its endpoint then.
                await Assert.ThrowsAsync<System.Web.HttpException>(() => helper.InternalUpdateRPEndpoint(
                    new EndpointModel { EndpointAddress = "http://127.0.0.1:18052", Username = "selbelixadmin", Password = "selbelix-admin" }, "services/selbelix-vconnect/nosettings"));
                Assert.Equal("http://127.0.0.1:18051", (await helper.GetRPEndpointSettings()).EndpointAddress);
            }
        }

        private sealed class AppAssembly : System.Web.Http.Dispatcher.IAssembliesResolver
        {
            public System.Collections.Generic.ICollection<System.Reflection.Assembly> GetAssemblies() => new[] { typeof(SelbeLix.Api.Controllers.AdminSettingsController).Assembly };
        }
    }
}
