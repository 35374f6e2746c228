using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.XmlRequests;
using SelbeLix.WAP.VConnect.Platforms.Commvault;
using Xunit;

namespace SelbeLix.Tests
{
	/// <summary>
	/// 058's CommvaultClient against a Commvault web console API served on 127.0.0.1 by the test:
	/// it signs in and creates a backup set, the server answering from the XML it was sent.
	/// </summary>
	public class CommvaultClientTests
	{
		[Fact]
		public void CreateBackupset_LogsInAndPostsTheBackupSet()
		{
			var port = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
			port.Start();
			var url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/webconsole/api/";
			port.Stop();
			var requests = new List<string>();
			using (var listener = new HttpListener())
			{
				listener.Prefixes.Add(url);
				listener.Start();
				var serving = System.Threading.Tasks.Task.Run(() =>
				{
					for (int i = 0; i < 2; i++)
					{
						var context = listener.GetContext();
						var xml = XElement.Parse(new System.IO.StreamReader(context.Request.InputStream).ReadToEnd());
						requests.Add(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + xml.Name + " " + context.Request.Headers["Authtoken"]);
						string body;
						if (context.Request.Url.AbsolutePath.EndsWith("/Login"))
						{
							// The token names the user whose base64-encoded password is right.
							var password = Encoding.UTF8.GetString(Convert.FromBase64String((string)xml.Attribute("password")));
							body = "{\"token\":\"QSDK " + (string)xml.Attribute("username") + (password == "secret" ? "" : "-refused") + "\",\"userGUID\":\"guid-1\"}";
						}
						else
						{
							var entity = xml.Descendants("entity").Single();
							body = "{\"response\":[{\"errorCode\":0,\"entity\":{\"applicationId\":" + (string)entity.Attribute("applicationId")
								+ ",\"backupsetId\":" + ((string)entity.Attribute("backupsetName")).Length + ",\"clientId\":"
								+ (((string)entity.Attribute("clientName")) == "esx-host-1" ? 11 : 0) + "}}]}";
						}
						var bytes = Encoding.UTF8.GetBytes(body);
						context.Response.ContentType = "application/json";
						context.Response.OutputStream.Write(bytes, 0, bytes.Length);
						context.Response.Close();
					}
				});

				var client = new CommvaultClient(url.TrimEnd('/'), "backup-admin", "secret");
				var request = new AppCreateBackupset(new RequestAssociation(new RequestEntity(applicationId: "106",
					backupsetName: "bs-sub1-daily", clientName: "esx-host-1", platform: "VMware")));
				var response = client.CreateBackupsetAsync(request).Result;

				Assert.True(serving.Wait(10000));
				Assert.Equal(new[]
				{
					"POST /webconsole/api/Login DM2ContentIndexing_CheckCredentialReq ",
					"POST /webconsole/api/Backupset AppCreateBackupset QSDK backup-admin"
				}, requests);
				var created = Assert.Single(response.Response);
				Assert.Equal(0, created.ErrorCode);
				Assert.Equal(106, created.Entity.ApplicationId);
				Assert.Equal("bs-sub1-daily".Length, created.Entity.BackupsetId);
				Assert.Equal(11, created.Entity.ClientId);
			}
		}
	}
}
