/*
 * Lazily builds two process-wide admin API clients that share one base URI, read once from portal
 * configuration when the type is initialized. The ApiClient admin client receives a handler
 * factory, while AdminManagementClient receives whatever handler WapAdminApiMessageHandler returns
 * at that moment. Both Lazy instances use ExecutionAndPublication, so each client is constructed
 * once even when first accessed concurrently.
 */
using System;
using System.Net.Http;
using System.Threading;
using SelbeLix.WAP.VConnect.ApiClient;
using Microsoft.Azure.Portal.Configuration;
using Microsoft.WindowsAzure.Server.AdminManagement;

namespace SelbeLix.WAP.VConnect.AdminExtension
{
	public static class ClientFactory
	{
		private static readonly Uri adminApiUri;
        private static MessageHandlerFactoryDelegate _messageHandlerFactory;
        private static object _wapAdminApiMessageHandlerLock = new object();
		private static BearerMessageProcessingHandler _wapAdminApiMessageHandler;
		/// <summary>
		/// Returns the cached handler over a WebRequestHandler, creating a new one when the field
		/// is null or the cached handler reports IsDisposed; a null field makes the ?? yield true,
		/// so the first read also creates one.
		/// </summary>
		private static BearerMessageProcessingHandler WapAdminApiMessageHandler
		{
			get
			{
				try
				{
					if ((_wapAdminApiMessageHandler?.IsDisposed ?? true) == true)
					{
						_wapAdminApiMessageHandler = new BearerMessageProcessingHandler(new WebRequestHandler());
					}
				}
				catch (ObjectDisposedException)
				{
					_wapAdminApiMessageHandler = new BearerMessageProcessingHandler(new WebRequestHandler());
				}

				if (_wapAdminApiMessageHandler == null)
				{
					lock (_wapAdminApiMessageHandlerLock)
					{
						if (_wapAdminApiMessageHandler == null)
						{
							_wapAdminApiMessageHandler = new BearerMessageProcessingHandler(new WebRequestHandler());
						}
					}
				}
				return _wapAdminApiMessageHandler;
			}
		}

		private static readonly Lazy<SelbeLix.WAP.VConnect.ApiClient.SelbeLixAdminClient> selbeLixAdminRestClient;
		private static readonly Lazy<AdminManagementClient> adminApiRestClient;

		static ClientFactory()
		{
			// A null or malformed RdfeAdminUri throws here, which surfaces as a
			// TypeInitializationException on the first use of ClientFactory.
			adminApiUri = new Uri(ConfigurationBase<OnPremPortalConfiguration>.Instance.RdfeAdminUri);
            // The SelbeLix client gets a factory and can build new handlers, while the admin
            // management client is given one shared handler instance.
            _messageHandlerFactory = () => { return new BearerMessageProcessingHandler(new WebRequestHandler()); };

            selbeLixAdminRestClient = new Lazy<SelbeLix.WAP.VConnect.ApiClient.SelbeLixAdminClient>(
				() => { return new SelbeLix.WAP.VConnect.ApiClient.SelbeLixAdminClient(adminApiUri, _messageHandlerFactory); },
				LazyThreadSafetyMode.ExecutionAndPublication);

			// The shared handler is read only inside this factory, which runs once, on the first
			// access of AdminManagementClient.
			adminApiRestClient = new Lazy<AdminManagementClient>(
				() => { return new AdminManagementClient(adminApiUri, WapAdminApiMessageHandler); },
				LazyThreadSafetyMode.ExecutionAndPublication);
		}

		public static SelbeLix.WAP.VConnect.ApiClient.SelbeLixAdminClient SelbeLixClient
		{
			get { return selbeLixAdminRestClient.Value; }
		}

		public static AdminManagementClient AdminManagementClient
		{
			get { return adminApiRestClient.Value; }
		}
	}
}
