/*
 * Builds certificate-based subscription credentials for the classic service management API and
 * provides a compute management client over them. Either constructor fixes the credentials, and
 * the Compute property then creates its client on first read and reuses it afterwards.
 */
using Microsoft.Azure;
using Microsoft.WindowsAzure.Management.Compute;

using System;
using System.Security.Cryptography.X509Certificates;

namespace SelbeLix.WAP.VConnect.Platforms.Azure.Management
{
    public class ServiceManagementHelper
    {
        private SubscriptionCloudCredentials _creds;
        private ComputeManagementClient _compute;

        public ComputeManagementClient Compute
        {
            get
            {
                // The client is created on first read and cached, so every later read returns the
                // same client built from the credentials held at that time.
                if (_compute == null)
                {
                    _compute = new ComputeManagementClient(_creds);
                }

                return _compute;
            }
        }

        public ServiceManagementHelper(SubscriptionCloudCredentials creds)
        {
            _creds = creds;
        }

        public ServiceManagementHelper(string base64CertString, string subscriptionId)
        {
            _creds = GetSubscriptionCredential(base64CertString, subscriptionId);
        }

        public static SubscriptionCloudCredentials GetSubscriptionCredential(string base64CertString, string subscriptionId)
        {
            // Convert.FromBase64String throws FormatException on malformed input, so a bad
            // certificate string fails before any client exists.
            var bytes = Convert.FromBase64String(base64CertString);
            X509Certificate2 cert = new X509Certificate2(bytes);
            CertificateCloudCredentials creds = new CertificateCloudCredentials(
                subscriptionId,
                cert);

            return creds;
        }
    }
}
