using System.Security.Principal;
using System.Threading;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    /// <summary>
    /// The user the current request runs as.
    /// </summary>
    public static class SelbeLixPrincipal
    {
        public static IPrincipal Current
        {
            get { return Thread.CurrentPrincipal; }
        }
    }
}
