/*
 * Turns connection data into a host, a port and a PSCredential wrapping the password in a
 * SecureString. Datacenter and cluster are copied across unchanged.
 */
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using System;
using System.Linq;
using System.Management.Automation;
using System.Security;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public class VSphereConnectionInfoForScript
    {
        public string HostServerName { get; set; }
        public int HostServerPort { get; set; }
        public PSCredential VIServerCred { get; set; }
        public string Datacenter { get; set; }
        public string Cluster { get; set; }

        public static VSphereConnectionInfoForScript CreateFrom(IVSphereConnectionData hc)
        {
            var securedPassword = new SecureString();

            // A null or empty password gives an empty SecureString instead of throwing.
            if (!string.IsNullOrEmpty(hc.Password))
            {
                hc.Password.ToCharArray().ToList().ForEach(c => securedPassword.AppendChar(c));
            }

            // new Uri throws on a null or non-absolute HostServerUrl. When the URL has no explicit
            // port, the scheme default is used, such as 443 for https.
            var uri = new Uri(hc.HostServerUrl);

            return new VSphereConnectionInfoForScript
            {
                HostServerName = uri.Host,
                HostServerPort = uri.Port,
                VIServerCred = new PSCredential(hc.UserName, securedPassword),
                Datacenter = hc.Datacenter,
                Cluster = hc.Cluster
            };
        }

    }
}
