using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.Caching;
using System.Security.Claims;
using System.Threading;
using System.Web;
using Microsoft.WindowsAzure.Management;

namespace SelbeLix.WAP.Billing.TenantExtension
{
    /// <summary>
    /// Stamps outgoing billing API calls with the bearer token, the user name and the user's role
    /// list, and caches roles per user and browser session. Responses pass through unchanged.
    /// </summary>
    public class BearerMessageProcessingHandler : MessageProcessingHandler
    {
        private static readonly ObjectCache UserRolesCache = MemoryCache.Default;
        
        /// <summary>
        /// Also keeps one user's cached roles from being served to another browser session.
        /// </summary>
        private const string RequestHeader_MsClientSessionId = "x-ms-client-session-id"; // Mandatory request header, included on every request from an authenticated Admin/Tenant Portal browser session. Use this to cache user claims to avoid heavy serialize/deserialize operations which add latency to each request.
        private const string ClaimsSchema_Upn = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/upn";
        private const string ClaimsSchema_Group = "http://schemas.xmlsoap.org/claims/Group";
        /// <summary>
        /// Roles are re-read from claims at most every 15 minutes per session.
        /// </summary>
        private const long UserRolesCacheItemExpiryDurationInSeconds = 900; // 15 min.

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="innerHandler">The actual handler that we delgate requests to (which will add the resource and site headers and finally do the call)</param>
        public BearerMessageProcessingHandler(HttpMessageHandler innerHandler)
            : base(innerHandler)
        {
        }

        protected override HttpRequestMessage ProcessRequest(HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
        {
            string bearerToken = AuthenticationHelper.GetPrincipalBearerToken();
            if (!String.IsNullOrWhiteSpace(bearerToken))
            {
                // With no token, any Authorization header already on the request is left as it
                // was.
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);
            }
            
            // Additional custom headers for our REST API less resource provider
            // Add the username somewhere
            if (HttpContext.Current == null || HttpContext.Current.User == null || HttpContext.Current.User.Identity == null)
            {
                return request;
            }

            IEnumerable<string> values;
            // An existing username header is kept, not replaced.
            if (!request.Headers.TryGetValues("x-ca-usageandbilling-username", out values))
            {
                request.Headers.TryAddWithoutValidation("x-ca-usageandbilling-username", HttpContext.Current.User.Identity.Name);
            }

            string clientSessionId = HttpContext.Current.Request.Headers[RequestHeader_MsClientSessionId];
            
            if (String.IsNullOrEmpty(clientSessionId))
            {
                // Just bail if no client session id is present; cannot cache without the session id key.
                return request;
            }
            
            IEnumerable<string> userRoleHeaderValues;
            // Removed first so a retried or reused request never carries two role values.
            if(request.Headers.TryGetValues("x-ca-usageandbilling-userroles", out userRoleHeaderValues))
            {
                //Remove Header if Present - the UserRoles header should only be added once per request.
                request.Headers.Remove("x-ca-usageandbilling-userroles");
            }

            string userRoles = GetUserRolesFromClaims(clientSessionId);

            // Null means no roles were found; the header is then omitted entirely.
            if (userRoles != null)
            {
                request.Headers.TryAddWithoutValidation("x-ca-usageandbilling-userroles", userRoles);
            }
            return request;
        }

        private string GetUserRolesFromClaims(string clientSessionId)
        {
            string value = null;
            // Lower-cased so the same session id in different casing maps to one cache entry.
            clientSessionId = clientSessionId.ToLowerInvariant();
            string userName = HttpContext.Current.User.Identity.Name ?? String.Empty;
            // The length prefix stops ambiguous joins: user "a|b" with session "c" gives
            // "3:a|b|c", which differs from user "a" with session "b|c", giving "1:a|b|c".
            string cacheKey = String.Concat(userName.Length.ToString(System.Globalization.CultureInfo.InvariantCulture), ":", userName, "|", clientSessionId);
            
            // Attempt to retrieve the user roles from the cache
            if (UserRolesCache.Contains(cacheKey))
            {
                value = UserRolesCache.Get(cacheKey).ToString();
                // An empty cached value falls through to a fresh claims lookup.
                if (!String.IsNullOrEmpty(value)) 
                {
                    return value;
                }
            }
            
            // Attempt to retrieve claims and populate the response headers, and add the collection to the cache
            string upn = null;
            IList<string> groups = null;
            
            // Only the base type is searched, so the private field is found on a subclass's
            // parent; an identity whose base type is null or object takes the ClaimsPrincipal path.
            Type userIdentityType = HttpContext.Current.User.Identity.GetType().BaseType;
            if (userIdentityType != null && userIdentityType != typeof(object))
            {
                // User's who sign in using username/password login flow will generate a ClaimsIdentity of type:System.Security.Principal.GenericIdentity
                // This type was derived from the abstract class ClaimsIdentity and exposes NameClaimType and RoleClaimType.
                // Try using reflection to get the "private ClaimsIdentity originalIdentity" object reference and if present, use its claims.
                try
                {
                    FieldInfo[] fields = userIdentityType.GetFields(BindingFlags.NonPublic | BindingFlags.Instance);
                    foreach (var field in fields)
                    {
                        if (field.Name.Equals("originalIdentity", StringComparison.OrdinalIgnoreCase))
                        {
                            ClaimsIdentity originalIdentity = field.GetValue(HttpContext.Current.User.Identity) as ClaimsIdentity;
                            
                            if(originalIdentity == null || !TryGetIdentityClaims(originalIdentity, out upn, out groups))
                            {
                                // User is not authenticated or cache issue: the SessionId may be stale with the current User's identity.
                                break;
                            }
                            // Groups joined with ";", e.g. ["Admins","Users"] gives
                            // "Admins;Users"; no groups gives an empty string, which is not
                            // cached.
                            value = String.Join(";", groups);
                            break;
                        }
                    }
                }
                catch(Exception)
                {
                    // We don't care if we fail is trying access the claims. Just don't log them and continue processing the request.
                }
            }
            else
            {
                // User's that sign in with Azure Active Directory or ADFS using an SSL mutual-authentication key certificate, use ClaimsIdentity of Type:ClaimsPrincipal.
                // In this case try the legacy approach to retrieving claims, but enumerating through all ClaimsPrincipal identities and looking for role claim type only.
                ClaimsPrincipal claimsPrincipal = HttpContext.Current.User as ClaimsPrincipal;
                if (claimsPrincipal != null)
                {
                    // Its results are discarded; the role string below comes only from each
                    // identity's role claims.
                    TryGetPrincipalClaims(claimsPrincipal, out upn, out groups);
                    var filteredClaims = new List<Claim>();

                    foreach (ClaimsIdentity claimsIdentity in claimsPrincipal.Identities)
                    {
                        if (claimsIdentity.HasClaim(c => c.Type == claimsIdentity.RoleClaimType))
                        {
                            // Only the first role claim of each identity is taken, so further
                            // roles on the same identity are dropped.
                            filteredClaims.Add(claimsIdentity.Claims.First(c => c.Type == claimsIdentity.RoleClaimType));
                        }
                    }
                    if (filteredClaims.Count > 0)
                    {
                        value = String.Join(";", filteredClaims.Select(rc => rc.Value));
                    }
                }
            }

            // Only non-empty results are cached, so users without roles are looked up again on
            // every request.
            if (!String.IsNullOrEmpty(value))
            {
                DateTimeOffset cacheExpiration = DateTimeOffset.Now.AddSeconds(UserRolesCacheItemExpiryDurationInSeconds);
                // Add does not overwrite; if another request stored the key first, that earlier
                // value stays.
                UserRolesCache.Add(cacheKey, value, cacheExpiration);
            }

            return value;
        }

        private static bool TryGetIdentityClaims(ClaimsIdentity claimsIdentity, out string upn, out IList<string> groups)
        {
            upn = null;
            groups = null;

            if (claimsIdentity == null || claimsIdentity.Claims == null)
            {
                // User is not authenticated
                return false;
            }

            List<Claim> claims = claimsIdentity.Claims.ToList();
            string nameClaimType = claimsIdentity.NameClaimType;
            string roleClaimType = claimsIdentity.RoleClaimType;

            return TryGetClaims(ref upn, ref groups, claims, nameClaimType, roleClaimType);
        }

        /// <summary>
        /// Succeeds only when a name claim exists; groups then come from the role claim type plus
        /// both group claim names, matched ignoring case, possibly as an empty list.
        /// </summary>
        private static bool TryGetClaims(ref string upn, ref IList<string> groups, IList<Claim> claims, string nameClaimType, string roleClaimType)
        {
            // get upn, claims.FirstOrDefault().Value
            Claim upnClaim = claims.FirstOrDefault(c => nameClaimType.Equals(c.Type, StringComparison.OrdinalIgnoreCase));
            if (upnClaim == null)
            {
                return false;
            }

            upn = upnClaim.Value;

            // get groups
            var roleClaimTypes = new HashSet<string>(new[] { roleClaimType, ClaimsSchema_Group, "group" });
            groups = claims.Where(c => roleClaimTypes.Contains(c.Type, StringComparer.OrdinalIgnoreCase)).Select(c => c.Value).ToList();

            return true;
        }

        private static bool TryGetPrincipalClaims(ClaimsPrincipal claimsPrincipal, out string upn, out IList<string> groups)
        {
            upn = null;
            groups = null;

            // Unauthenticated principals yield no UPN or groups even when claims are present.
            if (claimsPrincipal == null || claimsPrincipal.Identity == null || claimsPrincipal.Claims == null || !claimsPrincipal.Identity.IsAuthenticated)
            {
                // User is not authenticated
                return false;
            }
            
            Claim upnClaim = claimsPrincipal.Claims.FirstOrDefault(c => c.Type.Equals(ClaimsSchema_Upn, StringComparison.OrdinalIgnoreCase));
            if (upnClaim == null)
            {
                return false;
            }
            
            upn = upnClaim.Value;
            groups = claimsPrincipal.Claims.Where(c => c.Type.Equals(ClaimsSchema_Group, StringComparison.OrdinalIgnoreCase)).Select(c => c.Value).ToList();

            return true;
        }

        protected override HttpResponseMessage ProcessResponse(HttpResponseMessage response, System.Threading.CancellationToken cancellationToken)
        {
            return response;
        }
    }
}
