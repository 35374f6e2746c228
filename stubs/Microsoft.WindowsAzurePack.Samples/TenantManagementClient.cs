// Stand-in for the Windows Azure Pack sample tenant client (Microsoft.WindowsAzurePack.Samples.TenantManagementClient):
// a tenant API client signed in with a bearer token, answering from the service management store stand-in.
using System;
using Microsoft.WindowsAzure.Server.Management;

namespace Microsoft.WindowsAzurePack.Samples
{
    public class TenantManagementClient : ManagementClient
    {
        public TenantManagementClient(Uri baseEndpoint, string token) : base(baseEndpoint, new TokenMessageProcessingHandler(token)) { }
    }
}
