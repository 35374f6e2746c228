// Stands in for Microsoft.Azure.Common and Hyak.Common (the base of the Hyak-generated Azure management clients):
// credentials, the response base class and the service error.
using System;
using System.Net;
using System.Net.Http;

namespace Microsoft.Azure
{
    public abstract class SubscriptionCloudCredentials
    {
        public abstract string SubscriptionId { get; }
    }

    /// <summary>A bearer token for one subscription.</summary>
    public class TokenCloudCredentials : SubscriptionCloudCredentials
    {
        private readonly string subscriptionId;

        public TokenCloudCredentials(string token) : this(null, token) { }

        public TokenCloudCredentials(string subscriptionId, string token)
        {
            if (string.IsNullOrEmpty(token)) throw new ArgumentNullException(nameof(token));
            this.subscriptionId = subscriptionId;
            Token = token;
        }

        public override string SubscriptionId => subscriptionId;
        public string Token { get; }
    }

    /// <summary>A management certificate for one subscription (classic Service Management).</summary>
    public class CertificateCloudCredentials : SubscriptionCloudCredentials
    {
        private readonly string subscriptionId;

        public CertificateCloudCredentials(string subscriptionId, System.Security.Cryptography.X509Certificates.X509Certificate2 managementCertificate)
        {
            this.subscriptionId = subscriptionId;
            ManagementCertificate = managementCertificate ?? throw new ArgumentNullException(nameof(managementCertificate));
        }

        public override string SubscriptionId => subscriptionId;
        public System.Security.Cryptography.X509Certificates.X509Certificate2 ManagementCertificate { get; }
    }

    public class AzureOperationResponse
    {
        public HttpStatusCode StatusCode { get; set; }
        public string RequestId { get; set; } = Guid.NewGuid().ToString();
    }
}

namespace Hyak.Common
{
    public class CloudError
    {
        public string Code { get; set; }
        public string Message { get; set; }
    }

    public class CloudHttpResponseErrorInfo
    {
        public HttpStatusCode StatusCode { get; set; }
        public string ReasonPhrase { get; set; }
        public string Content { get; set; }
        public bool IsSuccessStatusCode => (int)StatusCode >= 200 && (int)StatusCode < 300;
    }

    /// <summary>An error answer of the service, with its HTTP status and error code.</summary>
    public class CloudException : Exception
    {
        public CloudException(string message) : base(message) { }

        public CloudException(string code, string message, HttpStatusCode statusCode) : base(message)
        {
            Error = new CloudError { Code = code, Message = message };
            Response = new CloudHttpResponseErrorInfo { StatusCode = statusCode, ReasonPhrase = statusCode.ToString(), Content = message };
        }

        public CloudError Error { get; set; }
        public CloudHttpResponseErrorInfo Response { get; set; }
        public string ErrorCode => Error?.Code;
        public string ErrorMessage => Error?.Message;
    }
}

namespace Microsoft.WindowsAzure.Management.Compute
{
    using Microsoft.Azure;

    /// <summary>
    /// Classic (Service Management) compute client. The project only constructs it; it keeps its credentials
    /// and has no operations, since none are called.
    /// </summary>
    public class ComputeManagementClient : IDisposable
    {
        public ComputeManagementClient(SubscriptionCloudCredentials credentials) { Credentials = credentials; }
        public SubscriptionCloudCredentials Credentials { get; }
        public void Dispose() { }
    }
}
