using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api;
using SelbeLix.WAP.VConnect.Api.Controllers;
using SelbeLix.WAP.VConnect.Api.Utility;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using Xunit;

namespace SelbeLix.Tests
{
    // The vConnect web API, its controllers hosted in-process through Web API's pipeline. The
    // app's own routes are hidden behind ResourceStringDecoder, so the pipeline gets a plain
    // {controller}/{action} route.
    internal static class VConnectApiHost
    {
        public static HttpClient Client()
        {
            var config = new HttpConfiguration { IncludeErrorDetailPolicy = IncludeErrorDetailPolicy.Always };
            // Other programs' controllers share names (AdminSettings): look only in the app's assembly.
            config.Services.Replace(typeof(System.Web.Http.Dispatcher.IAssembliesResolver), new AppAssemblies());
            config.Routes.MapHttpRoute("test", "test/{controller}/{action}");
            return new HttpClient(new HttpServer(config)) { BaseAddress = new Uri("http://localhost/") };
        }

        class AppAssemblies : System.Web.Http.Dispatcher.IAssembliesResolver
        {
            public ICollection<System.Reflection.Assembly> GetAssemblies() => new[] { typeof(LongRunningJobsController).Assembly };
        }

        // The request's database and, when given, its signed-in user, as SelbeLixApi's
        // Application_AuthenticateRequest puts them in the request's items.
        public static IDisposable UseDatabase(DatabaseSetting setting, ConnectedUserInfo user = null)
        {
            // Mono's web configuration maps the request's path under the application's virtual path.
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            HttpContext.Current = new HttpContext(new System.Web.Hosting.SimpleWorkerRequest("/", AppDomain.CurrentDomain.BaseDirectory, "", "", new System.IO.StringWriter()));
            HttpContext.Current.Items[HttpContextItemKeyConstants.ConfigSetting] = new ConfigSetting { Name = "default", DbSetting = setting };
            if (user != null) HttpContext.Current.Items[HttpContextItemKeyConstants.ConnectedUserInfo] = user;
            return new RequestEnd();
        }

        class RequestEnd : IDisposable
        {
            public void Dispose() => HttpContext.Current = null;
        }

        public static T Read<T>(HttpResponseMessage response)
        {
            var body = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, body);
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(body);
        }
    }
}
