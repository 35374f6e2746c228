/*
 * Wraps the server's admin REST API for OpenStack, SQL Server and Veeam backup, Azure, AWS and
 * Commvault connections in typed async methods. Every method follows the same path.
 * CreateRequestUri builds the address from an ApiUrlConstants base plus an action suffix, and adds
 * a query string for lookups keyed by connection. The shared httpClient then sends a GET, or a
 * POST or PUT with a JSON body. EnsureSucessStatusCode is handed the response, and only after it
 * returns is any body deserialized into the return type. No method here keeps state of its own
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts.Aws;
using SelbeLix.WAP.VConnect.DataContracts.Azure;
using SelbeLix.WAP.VConnect.DataContracts.Commvault;
using SelbeLix.WAP.VConnect.DataContracts.OpenStack;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.DataContracts.Veeam;
using Image = SelbeLix.WAP.VConnect.DataContracts.OpenStack.Image;

namespace SelbeLix.WAP.VConnect.ApiClient
{
	public partial class SelbeLixAdminClient : AbstractSelbeLixClient
	{
		#region OpenStack

		/// <summary>
		/// Sends the whole connection object as the POST body rather than an id, so the server gets
		/// the full connection details to work from. The reply is read as a JSON list of Image,
		/// which the using alias above binds to the OpenStack data contract.
		/// </summary>
		public async Task<List<Image>> GetOpenstackVmTemplateAsync(OpenStackConnectionIn connection)
		{
			Uri path = CreateRequestUri(ApiUrlConstants.UrlOpenStackVmTemplates);
			HttpResponseMessage result = await httpClient.PostAsJsonAsync(path.ToString(), connection);
			EnsureSucessStatusCode(result);
			return await result.Content.ReadAsAsync<List<Image>>();
		}

		/// <summary>
		/// With ResponseContentRead, the awaited GetAsync completes only once the whole body is
		/// buffered. The status check then runs before any attempt to deserialize the list.
		/// </summary>
		public async Task<List<OpenStackConnectionOut>> GetOpenStackConnections()
		{
			Uri path = CreateRequestUri(ApiUrlConstants.UrlOpenStackConnections + "/Get");
			HttpResponseMessage result = await httpClient.GetAsync(path, HttpCompletionOption.ResponseContentRead);
			EnsureSucessStatusCode(result);
			return await result.Content.ReadAsAsync<List<OpenStackConnectionOut>>();
		}

		/// <summary>
		/// Add and Update send the same OpenStackConnectionIn shape, and only the verb (POST here,
		/// PUT there) and the suffix differ. A caller must pick the right method, since the body
		/// alone looks the same for both.
		/// </summary>
		public async Task AddOpenStackConnectionsAsync(OpenStackConnectionIn connection)
		{
			Uri path = CreateRequestUri(ApiUrlConstants.UrlOpenStackConnections + "/Add");
			var result = await httpClient.PostAsJsonAsync(path.ToString(), connection);
			EnsureSucessStatusCode(result);
		}

		public async Task UpdateOpenStackConnectionsAsync(OpenStackConnectionIn connection)
		{
			Uri path = CreateRequestUri(ApiUrlConstants.UrlOpenStackConnections + "/Update");
			var result = await httpClient.PutAsJsonAsync(path.ToString(), connection);
			EnsureSucessStatusCode(result);
		}

		/// <summary>
		/// The id is posted as a bare JSON number, not wrapped in an object and not placed in the
		/// URL. A connectionId of 7 is sent as the body text 7.
		/// </summary>
		public async Task DeleteOpenStackConnectionsAsync(int connectionId)
		{
			Uri path = CreateRequestUri(ApiUrlConstants.UrlOpenStackConnections + "/Delete");
			var result = await httpClient.PostAsJsonAsync(path.ToString(), connectionId);
			EnsureSucessStatusCode(result);
		}

		/// <summary>
		/// Sync uses the same bare-number POST as Delete and differs only in the "/Sync" suffix. No
		/// response body is read.
		/// </summary>
		public async Task SyncOpenStackConnectionAsync(int connectionId)
		{
			Uri path = CreateRequestUri(ApiUrlConstants.UrlOpenStackConnections + "/Sync");
			var result = await httpClient.PostAsJsonAsync(path.ToString(), connectionId);
			EnsureSucessStatusCode(result);
		}

		/// <summary>
		/// As with the template call, the full connection is posted rather than an id. The reply is
		/// deserialized as a plain list of strings.
		/// </summary>
		public async Task<List<string>> GetOpenstackZonesAsync(OpenStackConnectionIn connection)
		{
			Uri path = CreateRequestUri(ApiUrlConstants.UrlOpenStackConnections + "/GetOpenStackAvailabilityZones");
			HttpResponseMessage result = await httpClient.PostAsJsonAsync(path.ToString(), connection);
			EnsureSucessStatusCode(result);
			return await result.Content.ReadAsAsync<List<string>>();
		}

		/// <summary>
		/// The id travels as a query string passed to CreateRequestUri as its second argument. For
		/// example, 12 becomes connectionId=12 instead of being appended to the path.
		/// </summary>
		public async Task<List<OpenStackNetworkInfo>> GetOpenStackConnectionNetworks(int connectionId)
		{
			var input = $"connectionId={connectionId}";
			var path = CreateRequestUri(ApiUrlConstants.UrlOpenStackConnectionNetworks, input);
			var result = await httpClient.GetAsync(path, HttpCompletionOption.ResponseContentRead);
			EnsureSucessStatusCode(result);
			return await result.Content.ReadAsAsync<List<OpenStackNetworkInfo>>();
		}

		/// <summary>
		/// Same query shape as the previous method but against a different base constant. The two
		/// differ only in which endpoint is hit, and both return OpenStackNetworkInfo lists.
		/// </summary>
		public async Task<List<OpenStackNetworkInfo>> GetConfiguredOpenStackNetworks(int connectionId)
		{
			var input = $"connectionId={connectionId}";
			var path = CreateRequestUri(ApiUrlConstants.UrlGetConfiguredOpenStackNetworks, input);
			var result = await httpClient.GetAsync(path, HttpCompletionOption.ResponseContentRead);
			EnsureSucessStatusCode(result);
			return await result.Content.ReadAsAsync<List<OpenStackNetworkInfo>>();
		}

		/// <summary>
		/// Uses PUT and, unlike the other update calls here, reads a response body.
		/// ReadAsAsync&lt;String&gt; deserializes that body as a JSON string value, so a body of
		/// "done" with quotes yields done without them.
		/// </summary>
		public async Task<String> ConfigureOpenStackConnectionNetworks(OpenStackConnectionNetworks input)
		{
			Uri path = CreateRequestUri(ApiUrlConstants.UrlConfigureOpenStackConnectionNetworks);
			HttpResponseMessage result = await httpClient.PutAsJsonAsync(path.ToString(), input);
			EnsureSucessStatusCode(result);
			return await result.Content.ReadAsAsync<String>();
		}

		/// <summary>
		/// Lists custom commands for one connection, keyed by id in the query string. The add,
		/// update and delete calls below reuse the same OpenStack connections base with
		/// CustomCommand suffixes.
		/// </summary>
		public async Task<List<ResourceCommandOut>> GetOpenStackCustomCommands(int connectionId)
		{
			var input = $"connectionId={connectionId}";
			var path = CreateRequestUri(ApiUrlConstants.UrlOpenStackConnections + "/GetCustomCommands", input);
			var result = await httpClient.GetAsync(path, HttpCompletionOption.ResponseContentRead);
			EnsureSucessStatusCode(result);
			return await result.Content.ReadAsAsync<List<ResourceCommandOut>>();
		}

		/// <summary>
		/// Add posts a ResourceCommandInput and Update puts the same type. On success neither reads
		/// a reply.
		/// </summary>
		public async Task AddOpenStackCustomCommandAsync(ResourceCommandInput input)
		{
			Uri path = CreateRequestUri(ApiUrlConstants.UrlOpenStackConnections + "/AddCustomCommand");
			var result = await httpClient.PostAsJsonAsync(path.ToString(), input);
			EnsureSucessStatusCode(result);
		}

		public async Task UpdateOpenStackCustomCommandAsync(ResourceCommandInput input)
		{
			Uri path = CreateRequestUri(ApiUrlConstants.UrlOpenStackConnections + "/UpdateCustomCommand");
			var result = await httpClient.PutAsJsonAsync(path.ToString(), input);
			EnsureSucessStatusCode(result);
		}

		/// <summary>
		/// Takes several command ids at once and posts them as a JSON array, so ids 3 and 8 become
		/// [3,8]. An empty list is still sent, as [].
		/// </summary>
		public async Task DeleteOpenStackCustomCommandAsync(List<Int32> commandIds)
		{
			Uri path = CreateRequestUri(ApiUrlConstants.UrlOpenStackConnections + "/DeleteCustomCommand");
			var result = await httpClient.PostAsJsonAsync(path.ToString(), commandIds);
			EnsureSucessStatusCode(result);
		}
		#endregion


		#region Veeam

		/// <summary>
		/// Only ConnectionId is read from the argument, and the rest of the object is ignored. A
		/// null connection throws NullReferenceException here before any request is made. Note the
		/// base is UrlBackupJobs, not the Veeam connections base.
		/// </summary>
		public async Task<List<BackupScheduleOut>> GetConnectionBackupSchedules(VeeamBackupConnectionIn connection)
		{
			var input = $"connectionId={connection.ConnectionId}";
			var path = CreateRequestUri(ApiUrlConstants.UrlBackupJobs + "/GetConnectionBackupSchedules", input);
			var result = await httpClient.GetAsync(path, HttpCompletionOption.ResponseContentRead);
			EnsureSucessStatusCode(result);
			return await result.Content.ReadAsAsync<List<BackupScheduleOut>>();
		}

		/// <summary>
		/// SQL Server connections sit in the Veeam region but use their own UrlSqlServerConnections
		/// base. They follow the same Get, Add, Update and Delete suffix pattern as the other
		/// connection kinds.
		/// </summary>
		public async Task<List<SqlServerConnectionOut>> GetSqlServerConnections()
		{
			Uri path = CreateRequestUri(ApiUrlConstants.UrlSqlServerConnections + "/Get");
			HttpResponseMessage result = await httpClient.GetAsync(path, HttpCompletionOption.ResponseContentRead);
			EnsureSucessStatusCode(result);
			return await result.Content.ReadAsAsync<List<SqlServerConnectionOut>>();
		}

		/// <summary>
		/// Returns bool? rather than bool, so a JSON null body comes back as null. A caller must
		/// handle null separately from false.
		/// </summary>
		public async Task<bool?> ValidateSqlServerConnection(SqlServerConnection connection)
		{
			Uri path = CreateRequestUri(ApiUrlConstants.UrlSqlServerConnections + "/ValidateSqlServerConnection");
			var result = await httpClient.PostAsJsonAsync(path.ToString(), connection);
			EnsureSucessStatusCode(result);
			return await result.Content.ReadAsAsync<bool?>();
		}

		/// <summary>
		/// Add and Update below send the same SqlServerConnection object, told apart only by POST
		/// versus PUT and the suffix.
		/// </summary>
		public async Task AddSqlServerConnectionAsync(SqlServerConnection connection)
		{
			Uri path = CreateRequestUri(ApiUrlConstants.UrlSqlServerConnections + "/Add");
			var result = await httpClient.PostAsJsonAsync(path.ToString(), connection);
			EnsureSucessStatusCode(result);
		}

		public async Task UpdateSqlServerConnectionAsync(SqlServerConnection connection)
		{
			Uri path = CreateRequestUri(ApiUrlConstants.UrlSqlServerConnections + "/Update");
			var result = await httpClient.PutAsJsonAsync(path.ToString(), connection);
			EnsureSucessStatusCode(result);
		}

		/// <summary>
		/// As with the other deletes, the id is posted as a bare JSON number and no reply body is
		/// read.
		/// </summary>
		public async Task DeleteSqlServerConnectionAsync(int connectionId)
		{
			Uri path = CreateRequestUri(ApiUrlConstants.UrlSqlServerConnections + "/Delete");
			var result = await httpClient.PostAsJsonAsync(path.ToString(), connectionId);
			EnsureSucessStatusCode(result);
		}

		/// <summary>
		/// Lists Veeam connections from the UrlVeeamConnections base, with the same buffered GET
		/// and status check as the other list calls.
		/// </summary>
		public async Task<List<VeeamBackupConnectionOut>> GetVeeamConnections()
		{
			Uri path = CreateRequestUri(ApiUrlConstants.UrlVeeamConnections + "/Get");
			HttpResponseMessage result = await httpClient.GetAsync(path, HttpCompletionOption.ResponseContentRead);
			EnsureSucessStatusCode(result);
			return await result.Content.ReadAsAsync<List<VeeamBackupConnectionOut>>();
		}

		/// <summary>
		/// Add posts and Update puts a VeeamBackupConnectionIn. Neither returns data, so a caller
		/// learns only whether the status check passed.
		/// </summary>
		public async Task AddVeeamConnectionsAsync(VeeamBackupConnectionIn connection)
		{
			Uri path = CreateRequestUri(ApiUrlConstants.UrlVeeamConnections + "/Add");
			var result = await httpClient.PostAsJsonAsync(path.ToString(), connection);
			EnsureSucessStatusCode(result);
		}

		public async Task UpdateVeeamConnectionsAsync(VeeamBackupConnectionIn connection)
		{
			Uri path = CreateRequestUri(ApiUrlConstants.UrlVeeamConnections + "/Update");
			var result = await httpClient.PutAsJsonAsync(path.ToString(), connection);
			EnsureSucessStatusCode(result);
		}

		/// <summary>
		/// The Veeam delete also posts the bare integer id.
		/// </summary>
		public async Task DeleteVeeamConnectionsAsync(int connectionId)
		{
			Uri path = CreateRequestUri(ApiUrlConstants.UrlVeeamConnections + "/Delete");
			var result = await httpClient.PostAsJsonAsync(path.ToString(), connectionId);
			EnsureSucessStatusCode(result);
		}

		/// <summary>
		/// Posts the full Veeam connection object instead of an id, so the server receives every
		/// connection field. The reply is read as a list of VeeamBackupRepository.
		/// </summary>
		public async Task<List<VeeamBackupRepository>> GetVeeamBackupRepositoriesAsync(VeeamBackupConnectionIn connection)
		{
			Uri path = CreateRequestUri(ApiUrlConstants.UrlVeeamConnections + "/GetVeeamBackupRepositories");
			HttpResponseMessage result = await httpClient.PostAsJsonAsync(path.ToString(), connection);
			EnsureSucessStatusCode(result);
			return await result.Content.ReadAsAsync<List<VeeamBackupRepository>>();
		}

		#endregion

		/// <summary>
		/// Azure lookups sit outside any region block. Both key on the connection id in the query
		/// string under the UrlAzure base, and this one returns AzureVMOSImage items.
		/// </summary>
		public async Task<List<AzureVMOSImage>> GetAzureVMOSImages(int connectionId)
		{
			var input = $"connectionId={connectionId}";
			var path = CreateRequestUri(ApiUrlConstants.UrlAzure + "/GetAzureVMOSImages", input);
			var result = await httpClient.GetAsync(path, HttpCompletionOption.ResponseContentRead);
			EnsureSucessStatusCode(result);
			return await result.Content.ReadAsAsync<List<AzureVMOSImage>>();
		}

		/// <summary>
		/// Same query form as the image lookup, but the reply is read as a plain list of strings.
		/// </summary>
		public async Task<List<string>> GetArmTemplates(int connectionId)
		{
			var input = $"connectionId={connectionId}";
			var path = CreateRequestUri(ApiUrlConstants.UrlAzure + "/GetArmTemplates", input);
			var result = await httpClient.GetAsync(path, HttpCompletionOption.ResponseContentRead);
			EnsureSucessStatusCode(result);
			return await result.Content.ReadAsAsync<List<string>>();
		}

		#region AWS

		/// <summary>
		/// AWS connection create, update, delete and sync go to UrlAwsConnections. The AWS lookups
		/// below go to UrlDashboardBase instead.
		/// </summary>
		public async Task<List<AwsConnectionOut>> GetAwsConnections()
		{
			Uri path = CreateRequestUri(ApiUrlConstants.UrlAwsConnections + "/Get");
			HttpResponseMessage result = await httpClient.GetAsync(path, HttpCompletionOption.ResponseContentRead);
			EnsureSucessStatusCode(result);
			return await result.Content.ReadAsAsync<List<AwsConnectionOut>>();
		}

		public async Task AddAwsConnectionsAsync(AwsConnectionIn connection)
		{
			Uri path = CreateRequestUri(ApiUrlConstants.UrlAwsConnections + "/Add");
			var result = await httpClient.PostAsJsonAsync(path.ToString(), connection);
			EnsureSucessStatusCode(result);
		}

		public async Task UpdateAwsConnectionsAsync(AwsConnectionIn connection)
		{
			Uri path = CreateRequestUri(ApiUrlConstants.UrlAwsConnections + "/Update");
			var result = await httpClient.PutAsJsonAsync(path.ToString(), connection);
			EnsureSucessStatusCode(result);
		}

		/// <summary>
		/// Buckets, security groups, subnets and subnet availability zones are each scoped to one
		/// connection through the connectionId query. The later lookups without an id carry no such
		/// scope.
		/// </summary>
		public async Task<List<AwsEntity>> GetAwsS3Buckets(int connectionId)
		{
			var input = $"connectionId={connectionId}";
			var path = CreateRequestUri(ApiUrlConstants.UrlDashboardBase + "/AwsS3Buckets", input);
			var result = await httpClient.GetAsync(path, HttpCompletionOption.ResponseContentRead);
			EnsureSucessStatusCode(result);
			return await result.Content.ReadAsAsync<List<AwsEntity>>();
		}

		/// <summary>
		/// Security groups deserialize into the same generic AwsEntity type as buckets.
		/// </summary>
		public async Task<List<AwsEntity>> GetAwsSecurityGroups(int connectionId)
		{
			var input = $"connectionId={connectionId}";
			var path = CreateRequestUri(ApiUrlConstants.UrlDashboardBase + "/AwsSecurityGroups", input);
			var result = await httpClient.GetAsync(path, HttpCompletionOption.ResponseContentRead);
			EnsureSucessStatusCode(result);
			return await result.Content.ReadAsAsync<List<AwsEntity>>();

		}

		/// <summary>
		/// Subnets are the only AWS lookup here typed as AwsSubnet. The others deserialize into the
		/// generic AwsEntity.
		/// </summary>
		public async Task<List<AwsSubnet>> GetAwsSubnets(int connectionId)
		{
			var input = $"connectionId={connectionId}";
			var path = CreateRequestUri(ApiUrlConstants.UrlDashboardBase + "/AwsSubnets", input);
			var result = await httpClient.GetAsync(path, HttpCompletionOption.ResponseContentRead);
			EnsureSucessStatusCode(result);
			return await result.Content.ReadAsAsync<List<AwsSubnet>>();
		}

		/// <summary>
		/// The request carries no connection id or query, so nothing in it ties the result to one
		/// connection. The regions, instance types and architectures calls that follow share this
		/// form.
		/// </summary>
		public async Task<List<AwsEntity>> GetAwsS3CannedACLs()
		{
			Uri path = CreateRequestUri(ApiUrlConstants.UrlDashboardBase + "/AwsS3CannedACLs");
			HttpResponseMessage result = await httpClient.GetAsync(path, HttpCompletionOption.ResponseContentRead);
			EnsureSucessStatusCode(result);
			return await result.Content.ReadAsAsync<List<AwsEntity>>();
		}

		public async Task<List<AwsEntity>> GetAwsS3Regions()
		{
			Uri path = CreateRequestUri(ApiUrlConstants.UrlDashboardBase + "/AwsS3Regions");
			HttpResponseMessage result = await httpClient.GetAsync(path, HttpCompletionOption.ResponseContentRead);
			EnsureSucessStatusCode(result);
			return await result.Content.ReadAsAsync<List<AwsEntity>>();
		}

		public async Task<List<AwsEntity>> GetAwsInstanceTypes()
		{
			Uri path = CreateRequestUri(ApiUrlConstants.UrlDashboardBase + "/AwsInstanceTypes");
			HttpResponseMessage result = await httpClient.GetAsync(path, HttpCompletionOption.ResponseContentRead);
			EnsureSucessStatusCode(result);
			return await result.Content.ReadAsAsync<List<AwsEntity>>();
		}

		public async Task<List<AwsEntity>> GetAwsArchitectures()
		{
			Uri path = CreateRequestUri(ApiUrlConstants.UrlDashboardBase + "/AwsArchitectures");
			HttpResponseMessage result = await httpClient.GetAsync(path, HttpCompletionOption.ResponseContentRead);
			EnsureSucessStatusCode(result);
			return await result.Content.ReadAsAsync<List<AwsEntity>>();
		}

		/// <summary>
		/// Returns to the per-connection form, passing connectionId in the query, and reads
		/// AwsEntity items.
		/// </summary>
		public async Task<List<AwsEntity>> GetAwsSubnetAvailabilityZones(int connectionId)
		{
			var input = $"connectionId={connectionId}";
			var path = CreateRequestUri(ApiUrlConstants.UrlDashboardBase + "/AwsSubnetAvailabilityZones", input);
			var result = await httpClient.GetAsync(path, HttpCompletionOption.ResponseContentRead);
			EnsureSucessStatusCode(result);
			return await result.Content.ReadAsAsync<List<AwsEntity>>();
		}

		/// <summary>
		/// The AWS delete posts the bare id, like the OpenStack and Veeam deletes.
		/// </summary>
		public async Task DeleteAwsConnectionsAsync(int connectionId)
		{
			Uri path = CreateRequestUri(ApiUrlConstants.UrlAwsConnections + "/Delete");
			var result = await httpClient.PostAsJsonAsync(path.ToString(), connectionId);
			EnsureSucessStatusCode(result);
		}

		/// <summary>
		/// Posts the bare id to the "/Sync" suffix, mirroring the OpenStack sync call.
		/// </summary>
		public async Task SyncAwsConnectionAsync(int connectionId)
		{
			Uri path = CreateRequestUri(ApiUrlConstants.UrlAwsConnections + "/Sync");
			var result = await httpClient.PostAsJsonAsync(path.ToString(), connectionId);
			EnsureSucessStatusCode(result);
		}

		/// <summary>
		/// These four AWS custom command calls mirror the OpenStack set. They take the same
		/// ResourceCommandInput and id-list shapes, and only the base constant differs.
		/// </summary>
		public async Task<List<ResourceCommandOut>> GetAwsCustomCommands(int connectionId)
		{
			var input = $"connectionId={connectionId}";
			var path = CreateRequestUri(ApiUrlConstants.UrlAwsConnections + "/GetCustomCommands", input);
			var result = await httpClient.GetAsync(path, HttpCompletionOption.ResponseContentRead);
			EnsureSucessStatusCode(result);
			return await result.Content.ReadAsAsync<List<ResourceCommandOut>>();
		}

		public async Task AddAwsCustomCommandAsync(ResourceCommandInput input)
		{
			Uri path = CreateRequestUri(ApiUrlConstants.UrlAwsConnections + "/AddCustomCommand");
			var result = await httpClient.PostAsJsonAsync(path.ToString(), input);
			EnsureSucessStatusCode(result);
		}

		public async Task UpdateAwsCustomCommandAsync(ResourceCommandInput input)
		{
			Uri path = CreateRequestUri(ApiUrlConstants.UrlAwsConnections + "/UpdateCustomCommand");
			var result = await httpClient.PutAsJsonAsync(path.ToString(), input);
			EnsureSucessStatusCode(result);
		}

		/// <summary>
		/// Posts the list of command ids as a JSON array. An empty list is still sent.
		/// </summary>
		public async Task DeleteAwsCustomCommandAsync(List<Int32> commandIds)
		{
			Uri path = CreateRequestUri(ApiUrlConstants.UrlAwsConnections + "/DeleteCustomCommand");
			var result = await httpClient.PostAsJsonAsync(path.ToString(), commandIds);
			EnsureSucessStatusCode(result);
		}

		#endregion

		#region Commvault
		/// <summary>
		/// Commvault has only a list call and an add call in this region. Both follow the same
		/// build, send, check and read sequence.
		/// </summary>
		public async Task<List<CommvaultConnectionOut>> GetCommvaultConnections()
		{
			Uri path = CreateRequestUri(ApiUrlConstants.UrlCommvaultConnections + "/Get");
			HttpResponseMessage result = await httpClient.GetAsync(path, HttpCompletionOption.ResponseContentRead);
			EnsureSucessStatusCode(result);
			return await result.Content.ReadAsAsync<List<CommvaultConnectionOut>>();
		}

		/// <summary>
		/// Posts a CommvaultConnectionIn as JSON. Only the status is checked, and no reply body is
		/// read.
		/// </summary>
		public async Task AddCommvaultConnectionsAsync(CommvaultConnectionIn connection)
		{
			Uri path = CreateRequestUri(ApiUrlConstants.UrlCommvaultConnections + "/Add");
			var result = await httpClient.PostAsJsonAsync(path.ToString(), connection);
			EnsureSucessStatusCode(result);
		}
		#endregion
	}
}
