/*
 * Tests the SPF client that SpfClientFactory builds. One test serves a VM's console RDP file from
 * an HttpListener on a free loopback port and checks that the client follows the VM's stream link
 * and reads the whole response, which arrives in two parts. The other tests seed entities through
 * the client's own Admin and VMM contexts, call one client method, and check its answer or read
 * the result back through those contexts. Those tests get their client from Client, whose URL
 * carries a fresh random segment.
 */
using System;
using System.Data.Services.Client;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SelbeLix.WAP.SpfClient;
using SelbeLix.WAP.SpfClient.Common;
using SelbeLix.WAP.SpfClient.SpfService;
using SelbeLix.WAP.VConnect.Public.Contracts;
using Xunit;
using Admin = SelbeLix.WAP.SpfClient.SpfAdmin;

namespace SelbeLix.Tests
{
	/// <summary>
	/// The SPF client through SpfClientFactory: a VM's console connect fetches the RDP file
	/// from the VM's console stream link on the SPF server, here an HttpListener on 127.0.0.1;
	/// the other cases run the client against the SPF stand-in (stubs/Microsoft.Data.Services.Client).
	/// </summary>
	public class SpfClientTests
	{
		[Fact]
		public void ConsoleConnectFetchesTheVmsRdpFileFromItsConsoleStreamLink()
		{
			// Binding to port 0 lets the OS pick a free port; the listener is stopped right away
			// so HttpListener can take that port for the test server.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			// The trailing slash is needed because an HttpListener prefix must end in "/".
			string root = "http://127.0.0.1:" + port + "/";
			using (var listener = new HttpListener())
			{
				listener.Prefixes.Add(root);
				listener.Start();
				var served = Task.Run(() =>
				{
					// GET .../VirtualMachines(ID=guid'..',StampId=guid'..')/VMConnection/$value
					HttpListenerContext ctx = listener.GetContext();
					// Both GUIDs are taken from the decoded path: group 1 is the VM ID and group 2
					// the stamp ID. They are echoed into the body, so the final assertion also
					// proves the request path carried the right IDs.
					Match key = Regex.Match(Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath), @"VirtualMachines\(ID=guid'([^']+)',StampId=guid'([^']+)'\)/VMConnection/\$value$");
					// The answer is 200 only when the path matches and the Accept header lists
					// application/x-rdp; otherwise it is a 404 with an empty body.
					bool rdp = ctx.Request.AcceptTypes != null && Array.IndexOf(ctx.Request.AcceptTypes, "application/x-rdp") >= 0;
					ctx.Response.StatusCode = key.Success && rdp ? 200 : 404;
					byte[] body = Encoding.UTF8.GetBytes(key.Success ? "full address:s:" + ctx.Request.Url.Host + "\r\ngatewayhostname:s:" + key.Groups[2].Value + "\r\npcb:s:" + key.Groups[1].Value + "\r\nsignature:s:" + new string('A', 6000) + "\r\n" : "");
					ctx.Response.ContentType = "application/x-rdp";
					// The file comes in two parts, the second a moment after the first.
					int first = Math.Min(body.Length, 4096);
					// Writing 4096 bytes, flushing and sleeping 300 ms makes the first read end
					// early. A client that reads once, or trusts a single buffer, gets a truncated
					// file and fails the equality check.
					ctx.Response.OutputStream.Write(body, 0, first);
					ctx.Response.OutputStream.Flush();
					System.Threading.Thread.Sleep(300);
					ctx.Response.OutputStream.Write(body, first, body.Length - first);
					ctx.Response.Close();
				});

				var client = (CASpfClient)SpfClientFactory.GetSpfClient(root + "SC2012R2", "spfadmin", "secret", SpfProviderVersionEnum.Spf2016);
				Guid stampId = Guid.NewGuid(), vmId = Guid.NewGuid();
				VMM vmm = client.GetVmm();
				// The VM's VMConnection edit link points at the listener path built from the same
				// two IDs the regex extracts.
				vmm.AddToVirtualMachines(new VirtualMachine
				{
					ID = vmId,
					StampId = stampId,
					Name = "web 01",
					VMConnection = new DataServiceStreamLink { EditLink = new Uri(client.SpfVmmUrl + "/VirtualMachines(ID=guid'" + vmId + "',StampId=guid'" + stampId + "')/VMConnection/$value") }
				});
				vmm.SaveChanges();

				// The second argument is a fresh GUID that matches no seeded entity; the file is
				// found through the stamp and VM IDs only.
				byte[] file = client.GetRdpFileForConsoleConnect(stampId, Guid.NewGuid(), vmId, "web 01");

				// The listener is inside a using block, so the wait must come first, or disposal
				// could cut off the second write.
				Assert.True(served.Wait(TimeSpan.FromSeconds(10)));
				// The signed file is longer than one 4096-byte read, and comes back whole.
				Assert.Equal("full address:s:127.0.0.1\r\ngatewayhostname:s:" + stampId + "\r\npcb:s:" + vmId + "\r\nsignature:s:" + new string('A', 6000) + "\r\n", Encoding.UTF8.GetString(file));
				Assert.Equal(root + "SC2012R2/VMM/Microsoft.Management.Odata.svc", client.SpfVmmUrl);
			}
		}

		/// <summary>
		/// Every call gets a service URL that no other call uses, ending in the given suffix, so
		/// seeded stamps, clouds and VMs never overlap between tests.
		/// </summary>
		static CASpfClient Client(string suffix)
		{
			return (CASpfClient)SpfClientFactory.GetSpfClient("http://127.0.0.1:8090/" + Guid.NewGuid().ToString("N") + suffix, "spfadmin", "secret");
		}

		/// <summary>
		/// Checks that a tenant-scoped VMM context keeps sending its own x-ms-principal-id header
		/// after another tenant's context and an admin call have run on the same client.
		/// </summary>
		[Fact]
		public void TenantCalls_LeaveTheSharedContext_AndEachTenantKeepsItsPrincipal()
		{
			var client = Client("/SC2012R2");
			Guid stampId = Guid.NewGuid(), cloudId = Guid.NewGuid();
			client.GetAdmin().AddToStamps(new Admin.Stamp { ID = stampId, Name = "vmm01" });
			client.GetAdmin().SaveChanges();
			client.GetVmm().AddToClouds(new Cloud { ID = cloudId, StampId = stampId, Name = "Gold" });
			client.GetVmm().SaveChanges();
			VMM alice = client.GetVmm(Guid.NewGuid(), "alice@example.test");
			string principal = null;
			alice.SendingRequest2 += (s, e) => principal = ((HttpWebRequestMessage)e.RequestMessage).HttpWebRequest.Headers["x-ms-principal-id"];

			// Another tenant's call on the same client, then an admin call.
			client.GetVmm(Guid.NewGuid(), "bob@example.test");
			client.IsVmmStampAndCloudExists(stampId, cloudId);
			alice.AddToVirtualMachines(new VirtualMachine { StampId = stampId, Name = "app01" });
			alice.SaveChanges();

			Assert.Equal("alice@example.test", principal);
		}

		[Fact]
		public void NetworkUpdate_AddsASubnetToANetworkThatHasNone()
		{
			var client = Client("/vmm");
			Guid stampId = Guid.NewGuid(), subscriptionId = Guid.NewGuid();
			var network = new VMNetwork { StampId = stampId, Name = subscriptionId + ":web", Enabled = true };
			client.GetVmm().AddToVMNetworks(network);
			client.GetVmm().SaveChanges();

			client.UpdateSpfVMNetwork(stampId, subscriptionId, new SpfNetworkModel { Id = network.ID, Name = network.Name, CreatedOrUpdatedBy = "alice@example.test", SpfSubnets = { new SpfSubnetModel { SubnetName = "web-1", SubnetMask = "10.0.0.0/23", StartingIP = "10.0.0.250", NumIps = 10 } } });

			// Single requires that the update made exactly one subnet for the network.
			var subnet = client.GetVmm().VMSubnets.Where(s => s.VMNetworkId == network.ID).ToList().Single();
			Assert.Equal("10.0.0.0/23", subnet.Subnet);
			Assert.Equal("10.0.1.3", client.GetVmm().StaticIPAddressPools.Where(p => p.VMSubnetId == subnet.ID).ToList().Single().IPAddressRangeEnd);
		}

		/// <summary>
		/// Checks that updating a network whose subnet has no IP pool changes the description and
		/// leaves exactly one subnet, neither duplicated nor dropped.
		/// </summary>
		[Fact]
		public void NetworkUpdate_KeepsASubnetThatHasNoPool()
		{
			var client = Client("/vmm");
			Guid stampId = Guid.NewGuid(), subscriptionId = Guid.NewGuid();
			var network = new VMNetwork { StampId = stampId, Name = subscriptionId + ":web", Enabled = true };
			client.GetVmm().AddToVMNetworks(network);
			client.GetVmm().SaveChanges();
			client.GetVmm().AddToVMSubnets(new VMSubnet { StampId = stampId, Name = "web-1", Subnet = "10.0.0.0/24", VMNetworkId = network.ID });
			client.GetVmm().SaveChanges();

			client.UpdateSpfVMNetwork(stampId, subscriptionId, new SpfNetworkModel { Id = network.ID, Name = network.Name, Description = "front end", CreatedOrUpdatedBy = "alice@example.test", SpfSubnets = { new SpfSubnetModel { SubnetName = "web-1", SubnetMask = "10.0.0.0/24", StartingIP = "10.0.0.10", NumIps = 10 } } });

			Assert.Equal("front end", network.Description);
			Assert.Single(client.GetVmm().VMSubnets.Where(s => s.VMNetworkId == network.ID).ToList());
		}

		/// <summary>
		/// Checks that the stamp lookup finds a stamp whose stored name is in capitals when given
		/// that exact name; the ID comes back as the GUID's string form.
		/// </summary>
		[Fact]
		public void StampId_IsFoundForAStampNamedInCapitals()
		{
			var client = Client("/SC2012R2");
			Guid stampId = Guid.NewGuid();
			client.GetAdmin().AddToStamps(new Admin.Stamp { ID = stampId, Name = "VMM01.contoso.test" });
			client.GetAdmin().SaveChanges();

			Assert.Equal(stampId.ToString(), client.GetStampId("VMM01.contoso.test"));
		}

		/// <summary>
		/// Two VMs share the stamp, so the lookup with a null subscription must pick by name, not
		/// return the first VM.
		/// </summary>
		[Fact]
		public void VmByName_WithoutASubscription_IsTheNamedVm()
		{
			var client = Client("/SC2012R2");
			Guid stampId = Guid.NewGuid();
			client.GetVmm().AddToVirtualMachines(new VirtualMachine { StampId = stampId, Name = "web01" });
			client.GetVmm().AddToVirtualMachines(new VirtualMachine { StampId = stampId, Name = "web02" });
			client.GetVmm().SaveChanges();

			Assert.Equal("web02", client.GetVirtualMachineByVMName(stampId.ToString(), null, "web02").Name);
		}
	}
}
