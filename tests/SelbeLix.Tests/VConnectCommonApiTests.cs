using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using CompatCheckAndMigrate.DataContracts;
using SelbeLix.Api.Controllers;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api;
using SelbeLix.WAP.VConnect.Api.Data.Discovery;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Utility;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Extensions;
using Xunit;

namespace SelbeLix.Tests
{
    // The vConnect API's controllers built on AdminTenantCommonController (050), called through Web
    // API's pipeline on a plain {controller}/{action} route (the app's own routes are hidden).
    public class VConnectCommonApiTests
    {
        static readonly DatabaseSetting DbSetting = new DatabaseSetting("127.0.0.1", "selbelix_test_vconnect_common", "selbelix", "selbelix");

        static HttpClient Client()
        {
            var config = new HttpConfiguration { IncludeErrorDetailPolicy = IncludeErrorDetailPolicy.Always };
            config.Services.Replace(typeof(System.Web.Http.Dispatcher.IAssembliesResolver), new AppAssemblies());
            config.Routes.MapHttpRoute("test", "test/{controller}/{action}");
            return new HttpClient(new HttpServer(config)) { BaseAddress = new Uri("http://localhost/") };
        }

        class AppAssemblies : System.Web.Http.Dispatcher.IAssembliesResolver
        {
            public ICollection<System.Reflection.Assembly> GetAssemblies() => new[] { typeof(DiscoveredResourcesController).Assembly };
        }

        // The controllers read their database from the request's ConfigSetting.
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
        public void DiscoveredResources_WebsiteDataComesBackWithoutTheDatabasePassword()
        {
            var factory = VConnectTestDatabase.Create(DbSetting);
            long id;
            using (var repo = (VConnectDataContext)factory.Create())
            {
                var website = new IISWebsite();
                website.Databases.Add(new Database { ConnectionString = "Server=127.0.0.1;Database=shop;User Id=shopuser;Password=s3cret" });
                var resource = new DiscoveredResourceData { ResourceName = "shop-site", ResourceType = ResourceConfigType.IISWebsite, DiscoveredDate = DateTime.UtcNow, ResourceData = website.JsonSerializeAndCompress() };
                repo.DiscoveredResources.Add(resource);
                repo.SaveChanges();
                id = resource.Id;
            }
            using (UseDatabase())
            using (var client = Client())
            {
                var response = client.GetAsync("test/DiscoveredResources/ResourceData?discoveredResourceId=" + id).Result;
                var body = response.Content.ReadAsStringAsync().Result;
                Assert.True(response.IsSuccessStatusCode, body);
                var json = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(body);
                Assert.Contains("shopuser", json);
                Assert.DoesNotContain("s3cret", json);
            }
        }
    }
}
