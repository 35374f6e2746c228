using Microsoft.Azure.Portal.Configuration;
using Microsoft.Azure.Portal.Controllers;

namespace SelbeLix.WAP.VConnect.AdminExtension.Controllers
{
    /// <summary>
    /// The vConnect admin portal extension's controller. ResourceProviderHelper verifies a registration
    /// against the admin API address held here (the portal's admin API, which forwards the registered service's path).
    /// </summary>
    public sealed class VConnectAdminExtensionController : ExtensionController
    {
        internal static readonly string adminAPIUri = ConfigurationBase<OnPremPortalConfiguration>.Instance.RdfeAdminUri;
    }
}
