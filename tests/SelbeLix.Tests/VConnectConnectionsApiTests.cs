using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Web;
using System.Web.Http;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api;
using SelbeLix.WAP.VConnect.Api.Utility;
using SelbeLix.WAP.VConnect.Api.Controllers;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.Public.Contracts;
using Xunit;

namespace SelbeLix.Tests
{
    // Platform connections through the vConnect API's connection controllers, hosted in-process as VConnectApiTests
    // does (the app's own routes are hidden: a plain {controller}/{action} route).
    public class VConnectConnectionsApiTests
    {
        static readonly DatabaseSetting DbSetting = new DatabaseSetting("127.0.0.1", "selbelix_test_vconnect_conns", "selbelix", "selbelix");

        static HttpClient Client()
        {
            var config = new HttpConfiguration { IncludeErrorDetailPolicy = IncludeErrorDetailPolicy.Always };
            config.Services.Replace(typeof(System.Web.Http.Dispatcher.IAssembliesResolver), new AppAssemblies());
            config.Routes.MapHttpRoute("test", "test/{controller}/{action}");
            return new HttpClient(new HttpServer(config)) { BaseAddress = new Uri("http://localhost/") };
        }

        class AppAssemblies : System.Web.Http.Dispatcher.IAssembliesResolver
        {
            public ICollection<System.Reflection.Assembly> GetAssemblies() => new[] { typeof(LongRunningJobsController).Assembly };
        }

        // The controllers read their database from the request's ConfigSetting, as SelbeLixApi's start puts it there.
        static IDisposable UseDatabase()
        {
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            HttpContext.Current = new HttpContext(new System.Web.Hosting.SimpleWorkerRequest("/", AppDomain.CurrentDomain.BaseDirectory, "", "", new System.IO.StringWriter()));
            HttpContext.Current.Items[HttpContextItemKeyConstants.ConfigSetting] = new ConfigSetting { Name = "default", DbSetting = DbSetting };
            return new RequestEnd();
        }

        class RequestEnd : IDisposable
        {
            public void Dispose() => HttpContext.Current = null;
        }

        [Fact]
        public void SqlServerConnection_WrongPasswordIsRefusedAndNothingStored()
        {
            var factory = VConnectTestDatabase.Create(DbSetting);
            using (UseDatabase())
            using (var client = Client())
            {
                // The service opens a SqlConnection to the server with the given login (the SQL Server stand-in on 127.0.0.1).
                var connection = new SqlServerConnection { ConnectionName = "sql-wrong", SqlServerName = "127.0.0.1", UserName = "selbelix", Password = "not-the-password" };
                var response = client.PostAsJsonAsync("test/SqlServerConnections/Add", connection).Result;
                Assert.False(response.IsSuccessStatusCode);
                Assert.Contains("Unable to connect to Sql server 127.0.0.1", response.Content.ReadAsStringAsync().Result);
            }
            using (var repo = (VConnectDataContext)factory.Create())
                Assert.Empty(repo.PlatformConnections.Where(c => c.ConnectionType == ConnectionTypeEnum.SqlServer).ToList());
        }
    }
}
