// Stands in for Microsoft.Rest.ClientRuntime.Azure.Authentication's ApplicationTokenProvider: a service principal's
// sign-in to Azure Resource Manager through the ADAL stand-in, handed back as the client runtime's bearer credentials.
using System.Threading.Tasks;
using Microsoft.IdentityModel.Clients.ActiveDirectory;

namespace Microsoft.Rest.Azure.Authentication
{
    public static class ApplicationTokenProvider
    {
        /// <summary>Signs the application in to the tenant (id or domain) with its secret; refused as ADAL refuses.</summary>
        public static async Task<ServiceClientCredentials> LoginSilentAsync(string domain, string clientId, string secret)
        {
            var result = await new AuthenticationContext("https://login.microsoftonline.com/" + domain)
                .AcquireTokenAsync("https://management.core.windows.net/", new ClientCredential(clientId, secret));
            return new TokenCredentials(result.AccessToken);
        }
    }
}
