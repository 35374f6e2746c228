/*
 * Creates a VimClient.CAVimClient for a vSphere connection by handing every argument straight to
 * its constructor, with no checks or state added here.
 */
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;

namespace SelbeLix.VMware.VimClient67
{
    class CAVimClient67
    {
        public static VimClient.CAVimClient Create(IVSphereConnectionData hc, bool isNotDisableSSO = false, bool isNotIgnoreCert = true, string hostName = null, string resourcePoolName = null, string folderName = null, string rootFolderPath = null, bool isUseConnectionCache = true)
        {
            // When the optional names are not given they reach the constructor as null; the cache
            // flag defaults to true.
            return new VimClient.CAVimClient(hc, isNotDisableSSO, isNotIgnoreCert, hostName, resourcePoolName, folderName, rootFolderPath, isUseConnectionCache);
        }
    }
}
