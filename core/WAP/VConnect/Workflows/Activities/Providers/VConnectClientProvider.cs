/*
 * Builds and hands out the admin and tenant API clients for a VConnect connection configured in
 * the workflow host. GetVConnectClientProvider looks the connection up through the
 * IConnectionsProvider extension and reads its URL, credentials and certificate setting. It then
 * constructs a new provider, so each call creates fresh clients rather than reusing earlier ones.
 * Both clients are created eagerly in the constructor with the same endpoint and credentials.
 */
using System;
using System.Activities;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using SelbeLix.WAP.VConnect.ApiClient;
using Trisul.Workflows.Contracts.Models.Connections;
using Trisul.Workflows.Contracts.Providers;

namespace SelbeLix.WAP.VConnect.Workflows.Activities.Providers
{
    public class VConnectClientProvider : IExtensionProvider
    {
        private readonly string _apiEndpoint;
        private readonly string _apiUserName;
        private readonly string _apiSecret;

        private readonly bool _isSkipCertValidation;
        
        private readonly SelbeLixAdminClient _selbeLixAdminClient;
        private readonly SelbeLixTenantClient _selbeLixTenantClient;

        /// <summary>
        /// apiEndpoint must be an absolute URI string, since new Uri throws otherwise; certificate
        /// checking is skipped when the flag is omitted.
        /// </summary>
        internal VConnectClientProvider(string apiEndpoint, string apiUserName, string apiSecret, bool isSkipCertValidation = true)
        {
            _apiEndpoint = apiEndpoint;
            _apiUserName = apiUserName;
            _apiSecret = apiSecret;
            _isSkipCertValidation = isSkipCertValidation;

            _selbeLixAdminClient = new SelbeLixAdminClient(new Uri(_apiEndpoint), _apiUserName, _apiSecret);
            _selbeLixTenantClient = new SelbeLixTenantClient(new Uri(_apiEndpoint), _apiUserName, _apiSecret);
            if (isSkipCertValidation)
            {
                ServicePointManager.ServerCertificateValidationCallback = ServerCertificateValidationCallback;
            }
        }

        public SelbeLixAdminClient GetAdminClient()
        {
            return _selbeLixAdminClient;
        }

        public SelbeLixTenantClient GetTenantClient()
        {
            return _selbeLixTenantClient;
        }

        private bool ServerCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return true;
        }

        public static VConnectClientProvider GetVConnectClientProvider(ActivityContext context, InArgument<string> connectionNameArgument)
        {
            var connectionProvider = context.GetExtension<IConnectionsProvider>();
            var connectionName = context.GetValue(connectionNameArgument);
            // A null connection-name argument falls back to the connection named
            // "DefaultVConnectApi".
            connectionName = connectionName ?? "DefaultVConnectApi";

            // Only connections of type VConnectV1 are looked up; if none is found, a plain
            // Exception is thrown.
            var connectionInfo = connectionProvider.GetConnection(connectionName, ConnectionType.VConnectV1);

            if (connectionInfo == null) throw new Exception("VConnect API connection information is not available in the RMS system");

            // The stored connection is read as a BasicHttpConnection, whose flag decides whether
            // the constructor installs the certificate callback.
            var basicHttpConnection = connectionInfo.GetConnection<BasicHttpConnection>();
            return new VConnectClientProvider(basicHttpConnection.Url, basicHttpConnection.UserName, basicHttpConnection.Password, basicHttpConnection.IsSkipServerCertValidation);
        }
    }
}
