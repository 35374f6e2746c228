// Stand-in for the Windows Azure Pack portal authentication helper (Microsoft.WindowsAzure.Management.AuthenticationHelper):
// gives the bearer token of the signed-in portal user, which the portal stand-in puts on the request.
using System.Security.Claims;
using System.Web;

namespace Microsoft.WindowsAzure.Management
{
    public static class AuthenticationHelper
    {
        /// <summary>The token of the current user: the request's Bearer authorization, else the identity's bootstrap token.</summary>
        public static string GetPrincipalBearerToken()
        {
            var header = HttpContext.Current?.Request.Headers["Authorization"];
            if (header != null && header.StartsWith("Bearer ", System.StringComparison.OrdinalIgnoreCase))
                return header.Substring(7).Trim();
            var identity = ClaimsPrincipal.Current?.Identity as ClaimsIdentity;
            return identity?.BootstrapContext as string;
        }
    }
}
