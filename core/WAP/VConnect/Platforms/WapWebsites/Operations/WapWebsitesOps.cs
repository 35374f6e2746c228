/*
 * Three abstract bases for WAP Websites operations, each adding a layer of addressing. The lowest
 * loads the platform connection once and caches an ADFS token. The cloud layer uses both to build
 * admin and cloud clients for one cloud id. The site layer adds subscription, webspace and site
 * name.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Jobs.Extensions;
using SelbeLix.WAP.VConnect.DataContracts.WapWebsites;
using SelbeLix.WAP.VConnect.Public.Contracts;
using Microsoft.Web.Hosting.Administration;
using Microsoft.Web.Hosting.Administration.Client;
using Microsoft.Web.Deployment;
using Wap.ApiClient.Websites;

namespace SelbeLix.WAP.VConnect.Platforms.WapWebsites.Operations
{
	public abstract class WapWebsiteSiteOperationBase : WapWebsiteCloudOperationBase
	{
		public string Subscription { get; set; }
		public string WebSpace { get; set; }
		public string SiteName { get; set; }

		public WapWebsiteSiteOperationBase(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
		{
		}

		
	}

	public abstract class WapWebsiteCloudOperationBase : WapWebsiteOperationBase
	{
		public string CloudId { get; set; }

		public WapWebsiteCloudOperationBase(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
		{
		}

		/// <summary>
		/// Each call builds a new client but reuses the cached token. CloudId must be set first.
		/// </summary>
		public WebCloudClient GetCloudClient()
		{
			return WebsitesHelper.CreateWebCloudClient(Connection.AdminEndpointUrl, CloudId, GetToken());
		}

		public WebAdminClient GetAdminClient()
		{
			return WebsitesHelper.CreateWebAdminClient(Connection.AdminEndpointUrl, CloudId, GetToken());
		}
	}

	public abstract class WapWebsiteOperationBase : VConnectOperation
    {
		protected WapWebsitesConnection _connection;
		private string _token;

		public int PlatformConnectionId { get; set; }

		public virtual string OpDescription
		{
			get
			{
				return GetType().Name;
			}
		}

		/// <summary>
		/// Loaded on first use from a short-lived repository, then cached. PlatformConnectionId
		/// must be set before the first access, because later changes are ignored.
		/// </summary>
		protected internal WapWebsitesConnection Connection
		{
			get
			{
				if (_connection == null)
				{
					using (IVConnectOpsProviderRepository repository = RepositoryFactory.Create())
					{
						_connection = new WapWebsitesConnection(repository.GetPlatformConnection(PlatformConnectionId));
					}
				}
				return _connection;
			}
		}

		public WapWebsiteOperationBase(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
		{
		}

		public string GetToken()
		{
			// The token is fetched once per operation instance. An empty string is treated as
			// absent and triggers a new request.
			if (string.IsNullOrEmpty(_token))
			{
				_token = WebsitesHelper.GetAdfsToken(Connection.AdfsAuthEndpointUrl, Connection.Domain, Connection.UserName, Connection.Password);
			}
			return _token;
		}
	}
}
