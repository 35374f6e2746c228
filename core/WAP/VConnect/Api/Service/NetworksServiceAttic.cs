/*
 * Defines a service class with no members beyond a constructor that forwards the admin flag to
 * AbstractService.
 */
namespace SelbeLix.WAP.VConnect.Api.Service
{
    using SelbeLix.WAP.Common;
    using SelbeLix.WAP.VConnect.Common;
    using SelbeLix.WAP.VConnect.Api.Data;

    public class NetworksServiceAttic : AbstractService
    {
        public NetworksServiceAttic(bool isAdmin) : base(isAdmin) { }
    }
}
