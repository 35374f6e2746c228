/*
 * Picks a vSphere client implementation that matches the version of the VMware.Vim assembly it can
 * load, then passes every connection option to that implementation's Create. Initialize stores a
 * fallback assembly path in static state. It must run before GetClient for that fallback to be
 * tried.
 */
using SelbeLix.VMware.VimClient.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using System;
using System.Reflection;
using VMwareVimClient55 = SelbeLix.VMware.VimClient55.CAVimClient55;
using VMwareVimClient60 = SelbeLix.VMware.VimClient60.CAVimClient60;
using VMwareVimClient67 = SelbeLix.VMware.VimClient67.CAVimClient67;

namespace SelbeLix.VMware.VimClient {

    public class CAVimClientFactory {

        /// <summary>
        /// Shared by all callers; null or empty means only the partial-name load is attempted.
        /// </summary>
        static private string _vmwareVimSignedAssemblyLocation;

        static public void Initialize(string vmwareVimSignedAssemblyLocation) {
            _vmwareVimSignedAssemblyLocation = vmwareVimSignedAssemblyLocation;
        }

        static public ICAVimClient GetClient(VSphereConnectionInfo hc, bool isNotDisableSSO = false, bool isNotIgnoreCert
            = true, string hostName = null, string resourcePoolName = null, string folderName = null, string rootFolderPath = null,
                bool isUseConnectionCache = true) {

            Assembly vimAssembly = Assembly.LoadWithPartialName("VMware.Vim");

            // The stored path is used only when the partial-name lookup returns null.
            if (vimAssembly == null && !string.IsNullOrEmpty(_vmwareVimSignedAssemblyLocation)) {

                vimAssembly = Assembly.LoadFrom(_vmwareVimSignedAssemblyLocation);
            }

            if (vimAssembly == null) {
                throw new ApplicationException("VMware.Vim.dll was not found. Please check if VMware PowerCLI is installed on VConnect API machine");
            }

            var vimAssemblyVersion = vimAssembly.GetName().Version;
            // Only major and minor count, so 6.7.0.1234 becomes "6.7" and any build of a supported
            // release maps to the same client.
            string vimAssemblyShortVersion = string.Format("{0}.{1}", vimAssemblyVersion.Major, vimAssemblyVersion.Minor);

            switch (vimAssemblyShortVersion) {
                case "5.5":
                    return VMwareVimClient55.Create(hc, isNotDisableSSO, isNotIgnoreCert, hostName, resourcePoolName, folderName, rootFolderPath, isUseConnectionCache);
                case "6.0":
                    return VMwareVimClient60.Create(hc, isNotDisableSSO, isNotIgnoreCert, hostName, resourcePoolName, folderName, rootFolderPath, isUseConnectionCache);
                case "6.7":
                    return VMwareVimClient67.Create(hc, isNotDisableSSO, isNotIgnoreCert, hostName, resourcePoolName, folderName, rootFolderPath, isUseConnectionCache);
            }

            // Reached for any other major.minor pair, for example "6.5".
            throw new ApplicationException("Unsupported VMware.Vim.dll version: " + vimAssemblyShortVersion);
        }
    }
}
