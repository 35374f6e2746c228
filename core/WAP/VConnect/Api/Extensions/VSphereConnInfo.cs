/*
 * Plain holder for vSphere connection settings. CreateFrom copies the server URL, user name,
 * password, datacenter and cluster one-to-one from an IVSphereConnectionData, so later changes to
 * the source's properties don't reach the copy.
 */
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public class VSphereConnInfo
    {
        public string HostServerUrl { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Datacenter { get; set; }
        public string Cluster { get; set; }


        public static VSphereConnInfo CreateFrom(IVSphereConnectionData hc)
        {
            return new VSphereConnInfo
            {
                HostServerUrl = hc.HostServerUrl,
                UserName = hc.UserName,
                Password = hc.Password,
                Datacenter = hc.Datacenter,
                Cluster = hc.Cluster
            };
        }
    }
}
