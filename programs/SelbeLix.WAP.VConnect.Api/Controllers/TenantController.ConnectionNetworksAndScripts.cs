/*
 * Serves tenant-facing read and script endpoints for a subscription's platform connections:
 * distributed virtual switch names, SPF VM cloud logical networks and their subnets, parameter
 * data-source and validation scripts, and subscription quota usage. Each action opens its own
 * VConnectDataContext in a using block and disposes it before the response is returned. Network
 * and subnet lookups build an SpfVmCloudConnection from the stored platform connection, then query
 * the SPF client created by SpfClientFactory using that connection's stamp and cloud IDs. Script
 * invocations hand their work to VMService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Hosting;
using SelbeLix.Api;
using SelbeLix.WAP.SpfClient;
using SelbeLix.WAP.SpfClient.Common;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.Api.Models;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Azure;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Services;
using Microsoft.WindowsAzure.Storage.Table;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Trisul.Workflows.Contracts.Models.RequestForm;
using SubscriptionConnectionInfoOut = SelbeLix.WAP.VConnect.ApiClient.DataContracts.SubscriptionConnectionInfoOut;


namespace SelbeLix.WAP.VConnect.Api.Controllers
{
	public sealed partial class TenantController : AdminTenantCommonController
	{
		[System.Web.Http.HttpGet]
		[WebAPI.OutputCache.CacheOutput(ServerTimeSpan = 180)]
		public List<string> GetConnectionDVSwitches(string subscriptionId, int connectionId, ConnectionTypeEnum connectionType)
		{
			using (VConnectDataContext context = this.GetDataContext())
			{
				var list = new List<string>();

				string dvSwitchesJson = context.GetConnectionDVSwitchesJson(connectionId, connectionType);

				// The stored JSON is read first, but the result is empty for any connection type
				// other than VCenter, even if JSON exists.
				if (string.IsNullOrEmpty(dvSwitchesJson) || connectionType != ConnectionTypeEnum.VCenter)
				{
					return new List<string>();
				}

				var dvSwitchesBasic = JsonConvert.DeserializeObject<List<VSphereDVSwitchInfo>>(dvSwitchesJson);
				// Deserializing the literal JSON "null" gives a null list, which leaves the result
				// empty.
				if (dvSwitchesBasic != null)
				{
					// Names keep the stored order, and duplicates are not removed.
					list.AddRange(dvSwitchesBasic.Select(x => x.DVSwitchName));
				}

				return list;
			}
		}

		[System.Web.Http.ActionName("SpfVmCloudConnectionNetworks")]
		[System.Web.Http.HttpGet]
		public List<SpfNetworkModel> GetSpfVmCloudConnectionNetworks(string subscriptionId, int connectionId)
		{
			using (VConnectDataContext context = this.GetDataContext())
			{
				var conn = new SpfVmCloudConnection(context.GetPlatformConnection(connectionId));
				return SpfClientFactory.GetSpfClient(conn).GetLogicalNetworks(conn.StampId(), conn.CloudId());
			}
		}

		[System.Web.Http.HttpPost]
		[System.Web.Http.ActionName("SpfVmCloudNetworkSubnets")]
		public SpfNetworkSubnetOut SpfVmCloudNetworkSubnets(string subscriptionId, SpfSubnetRequestIn input)
		{
			using (VConnectDataContext context = this.GetDataContext())
			{
				var conn = new SpfVmCloudConnection(context.GetPlatformConnection(input.ConnectionId));
				var client = SpfClientFactory.GetSpfClient(conn);

				// The network GUID is first taken from a resource config for this subscription
				// that has the same name and is in the Created state. It is read from that
				// config's NetworkGuid custom property.
				string networkId = context.ResourceConfigs.FirstOrDefault(
					x => x.ResourceType == ResourceConfigType.VirtualNetwork &&
						 x.ResourceName == input.NetworkName &&
						 x.SubscriptionId == subscriptionId &&
						 x.CurrentState == Public.Contracts.Provider.ResourceConfigState.Created)?.GetCustomProperty(nameof(SpfNetworkModel.NetworkGuid));

				if (string.IsNullOrEmpty(networkId))
				{
					// As a fallback, the connection's own network list is searched by name,
					// ignoring case under the current culture. The first match wins.
					var net = conn.GetConnectionNetworks(conn.Networks).FirstOrDefault(x => x.Name.Equals(input.NetworkName, StringComparison.CurrentCultureIgnoreCase));
					networkId = net?.id.ToString();
				}

				if (string.IsNullOrEmpty(networkId))
				{
					throw new SelbeLixOpError(string.Format("Network with name {0} not found on connection", input.NetworkName));
				}

				// Guid.Parse throws a FormatException if the stored NetworkGuid property is not a
				// valid GUID.
				List<SpfSubnetModel> subnets = client.GetSpfVmCloudNetworkSubnets(conn.StampId(), conn.CloudId(), Guid.Parse(networkId));

				return new SpfNetworkSubnetOut()
				{
					NetworkName = input.NetworkName,
					NetworkId = networkId,
					NetworkType = SpfNetworkType.STATIC_IP_POOL,
					Subnet = subnets.ToDictionary(x => x.SubnetId.ToString(), x => x.Address),
				};
			}
		}

		[System.Web.Http.ActionName("InvokeParameterDataSourceScript")]
		[System.Web.Http.HttpPost]
		public ParameterRemoteSourceOut InvokeParameterDataSourceScript(string subscriptionId, ParameterScriptInput input)
		{
			using (VConnectDataContext context = this.GetDataContext())
			{
				// The caller's user name comes from the current HTTP context. The data context is
				// passed along too, so the service must finish with it before this using block
				// disposes it.
				var currentUserName = SelbeLixApi.GetCurrentUserName(HttpContext.Current);
				return VMService.InvokeParameterDataSourceScript(input, subscriptionId, currentUserName, context);
			}
		}

		[System.Web.Http.ActionName("InvokeParameterValidationScript")]
		[System.Web.Http.HttpPost]
		public ParameterValidationOut InvokeParameterValidationScript(string subscriptionId, ParameterScriptInput input)
		{
			using (VConnectDataContext context = this.GetDataContext())
			{
				var currentUserName = SelbeLixApi.GetCurrentUserName(HttpContext.Current);
				return VMService.InvokeParameterValidationScript(input, subscriptionId, currentUserName, context);
			}
		}

		[System.Web.Http.HttpGet]
		public SubscriptionQuotaUsage GetSubscriptionQuotaUsage(string subscriptionId)
		{
			using (VConnectDataContext context = GetDataContext())
			{
				return context.GetSubscriptionQuotaUsage(subscriptionId);
			}
		}

	}
}
