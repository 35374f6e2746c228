/*
 * Returns the sign-in user and password for a VM, with the host server and client tools URLs.
 */
namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM
{
    public class VMCredentialsOut
    {
        public string UserName { get; set; }

        public string Password { get; set; }


        public string HostServerUrl { get; set; }


        public string ClientToolsUrl { get; set; }
    }
}
