/*
 * Builds per-subscription OData clients for the tenant VMM service and adds the stored bearer
 * token and principal header to every request those clients send. GetVMMService creates a client
 * and hooks SendingRequest2 to it, and GetVM uses that client to find a virtual machine by its
 * owner subscription and name.
 */
using System;
using System.Data.Services.Client;
using System.Linq;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using SelbeLix.WAP.SpfClient.SpfService;

namespace SelbeLix.WAP.SpfClient
{
    public class SpfWAPTenantClient
    {
        string _WAPtoken;
        Uri _WAPTenantEndpoint;
        string _WAPUser;

        public SpfWAPTenantClient(string wapToken, Uri wapTenantEndpoint, string wapUser = null)
        {
            this._WAPtoken = wapToken;
            this._WAPTenantEndpoint = wapTenantEndpoint;
            this._WAPUser = wapUser;
        }

        protected void SendingRequest2(object sender, SendingRequest2EventArgs e)
        {
            // The cast assumes the HttpWebRequest transport, and any other message type would
            // throw InvalidCastException.
            HttpWebRequestMessage message = (HttpWebRequestMessage)e.RequestMessage;
            if (!string.IsNullOrWhiteSpace(_WAPtoken))
            {
                message.HttpWebRequest.Headers["Authorization"] = new AuthenticationHeaderValue(
                    "Bearer",
                    _WAPtoken).ToString();
            }

            // The principal header is sent on every request and falls back to a fixed default when
            // no user was given.
            message.HttpWebRequest.Headers["x-ms-principal-id"] = this._WAPUser != null ? this._WAPUser : "principal@provider.example";
        }

        public VirtualMachine GetVM(string subscriptionId, string vmName)
        {
            // ToList runs the query and loads every match, and FirstOrDefault then returns null
            // when nothing matches.
            return GetVMMService(subscriptionId).VirtualMachines.Where(
                    v => v.Owner.RoleID == new Guid(subscriptionId) && v.Name == vmName
                ).ToList().FirstOrDefault();
        }

        public VMM GetVMMService(string subscriptionId)
        {
            VMM vmm = new VMM(
                            new Uri(this._WAPTenantEndpoint.AbsoluteUri + "//" + subscriptionId + "/services/systemcenter/VMM/")
                        );
            vmm.SendingRequest2 += new EventHandler<SendingRequest2EventArgs>(this.SendingRequest2);
            return vmm;
        }
    }
}
