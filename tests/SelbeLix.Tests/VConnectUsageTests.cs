/*
 * Checks that the storage usage generator turns a DataDomain connection's tenant units into usage
 * records. The test serves one JSON reply on a local HttpListener and records the request it
 * received. It then seeds a subscription linked to a connection pointing at that listener. One
 * hour of records is generated, and the test checks both the outgoing call and the single record
 * built from the unit matching the subscription.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Linq;
using System.Net;
using System.Text;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Engine.Usage;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using Xunit;

namespace SelbeLix.Tests
{
    // vConnect usage on a vConnect database on PostgreSQL, own database selbelix_test_vconnect_usage.
    public class VConnectUsageTests
    {
        static readonly DatabaseSetting DbSetting = new DatabaseSetting("127.0.0.1", "selbelix_test_vconnect_usage", "selbelix", "selbelix");
        /// <summary>
        /// Set after the first Factory call so the database is created only once per test run,
        /// however many tests call Factory.
        /// </summary>
        static bool _created;

        static VConnectRepositoryFactory Factory()
        {
#pragma warning disable 618
            Database.DefaultConnectionFactory = new EntityFramework.PostgreSQL.PgConnectionFactory();
#pragma warning restore 618
            var factory = new VConnectRepositoryFactory(DbSetting);
            if (!_created)
            {
                VConnectTestDatabase.Create(DbSetting);
                _created = true;
            }
            return factory;
        }

        // The storage usage of a subscription's Data Domain connection: the appliance (served on 127.0.0.1
        // by the test) lists its tenant units; the one named after the subscription becomes the hour's record.
        [Fact]
        public void StorageUsageRecords_FromTheDataDomainTenantUnits()
        {
            var factory = Factory();
            // Binding to port 0 lets the OS choose a free port. The listener is stopped right away
            // so HttpListener can take that port for the URL.
            var port = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            port.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/rest/";
            port.Stop();
            string request = null;
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                // The handler serves exactly one request on a background task and keeps its
                // method, path and Authorization header for the check below.
                var serving = System.Threading.Tasks.Task.Run(() =>
                {
                    var context = listener.GetContext();
                    request = context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + context.Request.Headers["Authorization"];
                    // Two tenant units come back; only the one named sub-dd matches the
                    // subscription, so the other must not produce a record.
                    var bytes = Encoding.UTF8.GetBytes("[{\"TenantUnitName\":\"sub-dd\",\"TenantUnitId\":\"tu-7\",\"TenantName\":\"Contoso\",\"TotalStorageSize\":1536},"
                        + "{\"TenantUnitName\":\"someone-else\",\"TenantUnitId\":\"tu-8\",\"TenantName\":\"Other\",\"TotalStorageSize\":99}]");
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                });

                // The usage window is the first hour of the current UTC day, from midnight to one
                // o'clock.
                var start = DateTime.UtcNow.Date;
                using (var repo = (VConnectDataContext)factory.Create())
                {
                    var subscription = new SubscriptionData { SubscriptionId = "sub-dd", SubscriptionName = "Storage", CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow, QuotaUpdatedTime = DateTime.UtcNow, DeletedTime = DateTime.UtcNow };
                    repo.Subscriptions.Add(subscription);
                    var connection = new PlatformConnectionData { ConnectionName = "dd-lab", ConnectionType = ConnectionTypeEnum.DataDomain, IsEnabledForProvisioning = true, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
                    connection.SetCustomProperty("ServerUrl", url);
                    connection.SetCustomProperty("UserName", "dd-admin");
                    connection.SetCustomProperty("Password", "secret");
                    repo.PlatformConnections.Add(connection);
                    repo.SaveChanges();
                    repo.SubscriptionConnections.Add(new SubscriptionConnectionsData { SubscriptionId = "sub-dd", ConnectionId = connection.ConnectionId, ConnectionName = "dd-lab", ConnectionType = ConnectionTypeEnum.DataDomain, CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow });
                    repo.SaveChanges();

                    // GetUsageRecords makes the HTTP call itself, so the background task finishes
                    // only after this line.
                    var record = Assert.Single(new StorageUsageRecordsGenerator(start, start.AddHours(1)).GetUsageRecords(repo, new List<SubscriptionData> { subscription }));

                    // Waiting up to ten seconds both ensures the handler ran and makes its write
                    // to request visible here.
                    Assert.True(serving.Wait(10000));
                    // The header is HTTP Basic built from the connection's UserName and Password,
                    // sent to the tenant-units path under /rest/.
                    Assert.Equal("GET /rest/tenant-units Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("dd-admin:secret")), request);
                    // The resource id is "S_" followed by the matching unit's TenantUnitId, tu-7.
                    Assert.Equal("S_tu-7", record.ResourceId);
                    Assert.Equal("sub-dd", record.SubscriptionId);
                    Assert.Equal("DataDomainStorage", record.ServiceType);
                    Assert.Equal(start.AddHours(1), record.EndTime);
                    // The size is carried over as the string "1536", taken unchanged from the
                    // unit's TotalStorageSize.
                    Assert.Equal("1536", record.Resources.Single(r => r.Key == "TotalStorageSize").Value);
                    Assert.Equal("Contoso", record.Properties.Single(p => p.Key == "TenantName").Value);
                }
            }
        }
    }
}
