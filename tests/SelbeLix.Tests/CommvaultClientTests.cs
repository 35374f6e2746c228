using System;
using System.Linq;
using System.Threading;
using CommvaultApi;
using SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.XmlRequests;
using SelbeLix.WAP.VConnect.Platforms.Commvault;
using Xunit;

namespace SelbeLix.Tests
{
	/// <summary>
	/// CommvaultClient against the Commvault web console stand-in on 127.0.0.1:
	/// it signs in and creates a backup set on a client of the console.
	/// </summary>
	public class CommvaultClientTests
	{
		[Fact]
		public void CreateBackupset_LogsInAndPostsTheBackupSet()
		{
			const string url = "http://127.0.0.1:18751/webconsole/api";
			using (var console = new CommvaultStandIn(url))
			{
				int clientId = console.AddClient("esx-host-1", "VMWAREPSEUDOCLIENT");

				var client = new CommvaultClient(url, "backup-admin", "secret");
				var request = new AppCreateBackupset(new RequestAssociation(new RequestEntity(applicationId: "106",
					backupsetName: "bs-sub1-daily", clientName: "esx-host-1", platform: "VMware")));
				var response = client.CreateBackupsetAsync(request).Result;

				var created = Assert.Single(response.Response);
				Assert.Equal(0, created.ErrorCode);
				Assert.Equal(106, created.Entity.ApplicationId);
				Assert.Equal(clientId, created.Entity.ClientId);
				var listed = Assert.Single(client.ListBackupsetAsync(clientId.ToString()).Result.BackupsetProperties).CommvaultEntity;
				Assert.Equal(created.Entity.BackupsetId, listed.BackupsetId);
				Assert.Equal("bs-sub1-daily", listed.BackupsetName);
			}
		}

		// Like a web request's context: a continuation posted to it waits for the request's thread, which stays blocked here, so it never runs.
		sealed class RequestContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) { }
		}

		[Fact]
		public void Token_OnAWebRequestThread_SignsInWithoutHanging()
		{
			const string url = "http://127.0.0.1:18751/webconsole/api";
			using (new CommvaultStandIn(url))
			{
				var client = new CommvaultClient(url, "backup-admin", "secret");
				string token = null;
				var request = new Thread(() => { SynchronizationContext.SetSynchronizationContext(new RequestContext()); token = client.Token; }) { IsBackground = true };
				request.Start();
				Assert.True(request.Join(TimeSpan.FromSeconds(30)), "the sign-in hangs");
				Assert.False(string.IsNullOrEmpty(token));
			}
		}
	}
}
