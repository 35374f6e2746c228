using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Linq;
using System.Threading.Tasks;
using IsilonApi;
using Newtonsoft.Json;
using SelbeLix.ApiClient.DataContracts;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts.IsilonOneFS;
using SelbeLix.WAP.VConnect.Platforms.IsilonOneFs;
using SelbeLix.WAP.VConnect.Platforms.IsilonOneFs.Services;
using SelbeLix.WAP.VConnect.Public.Contracts;
using Xunit;

namespace SelbeLix.Tests
{
	/// <summary>
	/// The Isilon OneFS platform (FileShareService over OneFSRestHelper) against the OneFS stand-in
	/// (stubs/IsilonApi, 127.0.0.1:18591), reached through the subscription's FileShare connection in the
	/// vConnect database selbelix_test_isilon_platform.
	/// </summary>
	public class IsilonPlatformTests
	{
		static readonly DatabaseSetting DbSetting = new DatabaseSetting("127.0.0.1", "selbelix_test_isilon_platform", "selbelix", "selbelix");
		static readonly object Lock = new object();
		static VConnectRepositoryFactory _factory;
		static IsilonStandIn _cluster;

		static VConnectRepositoryFactory Factory()
		{
			lock (Lock)
			{
				if (_factory != null) return _factory;
				var factory = VConnectTestDatabase.Create(DbSetting);
				_cluster = new IsilonStandIn(18591, "isiadmin", "secret");
				return _factory = factory;
			}
		}

		/// <summary>A subscription with a FileShare connection whose parameters point at the stand-in with this password.</summary>
		static string AddSubscriptionConnection(VConnectRepositoryFactory factory, string password)
		{
			string subscriptionId = Guid.NewGuid().ToString();
			using (var repo = (VConnectDataContext)factory.Create())
			{
				repo.Subscriptions.Add(new SubscriptionData { SubscriptionId = subscriptionId, SubscriptionName = "Tenant", CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow, QuotaUpdatedTime = DateTime.UtcNow, DeletedTime = DateTime.UtcNow });
				// The "N" format gives 32 hex digits without hyphens, so connection names never
				// collide across tests.
				var connection = new PlatformConnectionData { ConnectionName = "isilon-" + Guid.NewGuid().ToString("N"), ConnectionType = ConnectionTypeEnum.FileShare, IsEnabledForProvisioning = true, IsEnabledForServiceRequests = true, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
				// Unlike the cloud connections, all settings go into one Parameters property as a
				// JSON list of ParamVal, with the password typed SecureString.
				connection.SetCustomProperty("Parameters", JsonConvert.SerializeObject(new List<ParamVal>
				{
					new ParamVal("OneFSClusterUrl", "http://127.0.0.1:18591/", "String"),
					new ParamVal("Username", "isiadmin", "String"),
					new ParamVal("Password", password, "SecureString"),
				}));
				repo.PlatformConnections.Add(connection);
				repo.SaveChanges();
				// Added after the first save because it needs the connection's ConnectionId.
				repo.SubscriptionConnections.Add(new SubscriptionConnectionsData { SubscriptionId = subscriptionId, ConnectionId = connection.ConnectionId, ConnectionName = connection.ConnectionName, ConnectionType = ConnectionTypeEnum.FileShare, CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow });
				repo.SaveChanges();
			}
			return subscriptionId;
		}

		/// <summary>
		/// At most five folders, plus a per-folder limit in GB: "2" becomes a hard threshold of 2 ×
		/// 1024³ = 2147483648 bytes on the cluster, and "-1" is the unlimited case.
		/// </summary>
		static List<QuotaSetting> PerFolderQuota(string gb) => new List<QuotaSetting>
		{
			new QuotaSetting { Key = "MaxSharedFoldersCountQuota", Value = "5" },
			new QuotaSetting { Key = "PerSharedFolderGBQuota", Value = gb },
		};

		static SharedFolderOut Create(VConnectRepositoryFactory factory, string subscriptionId, string name)
		{
			var service = IsilonRPSetting.CreateFileShareService(factory, subscriptionId, true);
			var subscription = new Subscription { SubscriptionId = subscriptionId, SubscriptionName = "Tenant" };
			// The path nests the folder under the subscription id; the read-write user and
			// read-only group later appear as ACL trustees.
			var folder = new SharedFolderIn { Name = name, Path = "/" + subscriptionId + "/" + name, RwUserIdentities = "alice", RoGroupIdentities = "auditors" };
			// .Result blocks on the async call and wraps any failure in an AggregateException,
			// which the wrong-password test unwraps.
			return Task.Run(() => service.CreateSharedFolder(subscription, folder, PerFolderQuota("2"))).Result;
		}

		[Fact]
		public void CreateSharedFolder_ThroughTheSubscriptionsConnection_EndsInTheCluster()
		{
			var factory = Factory();
			string subscriptionId = AddSubscriptionConnection(factory, "secret");

			var created = Create(factory, subscriptionId, "projects");

			Assert.Equal("/" + subscriptionId + "/projects", created.RootUNC);
			string path = "ifs/" + subscriptionId + "/projects";
			// On the cluster the folder sits under ifs/, while RootUNC starts at the subscription
			// id.
			Assert.Contains(path, _cluster.Directories);
			var quota = _cluster.Quotas.Single(q => (string)q["path"] == path);
			Assert.Equal(2L * 1024 * 1024 * 1024, (long)quota["thresholds"]["hard"]);
			var acl = _cluster.Acl(path);
			// The owner is root; the configured identities appear only as trustees, sorted here so
			// their order does not matter.
			Assert.Equal("root", (string)acl["owner"]["name"]);
			Assert.Equal(new[] { "alice", "auditors" }, acl["acl"].Select(a => (string)a["trustee"]["name"]).OrderBy(n => n).ToArray());
			using (var repo = (VConnectDataContext)factory.Create())
				Assert.Equal(ConnectionTypeEnum.FileShare, repo.SubscriptionConnections.Single(s => s.SubscriptionId == subscriptionId).ConnectionType);

			// A second service, built without the third argument, reads the identities back from
			// the subscription's folder list.
			var listed = Task.Run(() => IsilonRPSetting.CreateFileShareService(factory, subscriptionId).GetSharedFoldersForSubscription(subscriptionId, false)).Result.Single();
			Assert.Equal("alice", listed.RwUserIdentities);
			Assert.Equal("auditors", listed.RoGroupIdentities);
		}

		[Fact]
		public void UpdateSharedFoldersQuotaTask_SetsTheNewQuotaOnEachFolder()
		{
			var factory = Factory();
			string subscriptionId = AddSubscriptionConnection(factory, "secret");
			Create(factory, subscriptionId, "data");

			// Sync takes only the subscription and settings; the new limit reaches the cluster
			// once InternalProcess runs on a task built with the factory.
			UpdateSharedFoldersQuotaScheduledTask.Sync(subscriptionId, PerFolderQuota("7"));
			new UpdateSharedFoldersQuotaScheduledTask(factory).InternalProcess();

			var quota = _cluster.Quotas.Single(q => (string)q["path"] == "ifs/" + subscriptionId + "/data");
			// 7 GB in bytes: 7 × 1024³ = 7516192768.
			Assert.Equal(7L * 1024 * 1024 * 1024, (long)quota["thresholds"]["hard"]);
		}

		[Fact]
		public void UpdateSharedFoldersQuotaTask_Unlimited_LiftsTheFoldersLimit()
		{
			var factory = Factory();
			string subscriptionId = AddSubscriptionConnection(factory, "secret");
			Create(factory, subscriptionId, "media");

			// With -1 the quota stays on the cluster but is no longer enforced.
			UpdateSharedFoldersQuotaScheduledTask.Sync(subscriptionId, PerFolderQuota("-1"));
			new UpdateSharedFoldersQuotaScheduledTask(factory).InternalProcess();

			var quota = _cluster.Quotas.Single(q => (string)q["path"] == "ifs/" + subscriptionId + "/media");
			Assert.False((bool)quota["enforced"]);
		}

		[Fact]
		public void DeleteSharedFolder_RemovesItsDirectoryAndQuota()
		{
			var factory = Factory();
			string subscriptionId = AddSubscriptionConnection(factory, "secret");
			Create(factory, subscriptionId, "old");

			// .Wait rethrows a failure wrapped in AggregateException, failing the test.
			Task.Run(() => IsilonRPSetting.CreateFileShareService(factory, subscriptionId).DeleteSharedFolder(subscriptionId, "old")).Wait();

			string path = "ifs/" + subscriptionId + "/old";
			Assert.DoesNotContain(path, _cluster.Directories);
			Assert.DoesNotContain(_cluster.Quotas, q => (string)q["path"] == path);
			// Only the folder goes; the subscription's parent directory stays.
			Assert.Contains("ifs/" + subscriptionId, _cluster.Directories);
		}

		[Fact]
		public void ConnectionWithWrongPassword_IsRefused()
		{
			var factory = Factory();
			string subscriptionId = AddSubscriptionConnection(factory, "wrong");

			// The refusal arrives wrapped by the .Result in Create, so the inner exception is the
			// service's RESTFaultException.
			var error = Assert.Throws<AggregateException>(() => Create(factory, subscriptionId, "refused"));

			Assert.IsType<RESTFaultException>(error.InnerException);
			Assert.Contains("AEC_UNAUTHORIZED", error.InnerException.Message);
			// No directory containing this subscription id was made.
			Assert.DoesNotContain(_cluster.Directories, d => d.Contains(subscriptionId));
		}
	}
}
