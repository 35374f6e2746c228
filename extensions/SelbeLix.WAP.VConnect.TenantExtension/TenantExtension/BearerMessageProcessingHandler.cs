/*
 * Stamps outgoing HTTP requests with the caller's identity before they pass to the inner handler.
 * ProcessRequest sets a Bearer Authorization header and adds a username header when one is absent.
 * Unless an app setting turns it off or the incoming web request lacks a client session id, it
 * also replaces any user-roles header with a value built by GetUserRolesFromClaims. That method
 * reads roles either from an "originalIdentity" field found by reflection or from the principal's
 * role claims. It then compresses them and keeps them for 900 seconds in the process-wide default
 * memory cache, keyed by user and session.
 */
namespace SelbeLix.TenantExtension
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Reflection;
    using System.Runtime.Caching;
    using System.Security.Claims;
    using System.Web;
    using Microsoft.WindowsAzure.Management;
    using System.Configuration;
    using SelbeLix.WAP.VConnect.Public.Contracts.Extensions;

    /// <summary>
    /// Runs on the request side of the HttpClient pipeline. The user-name and role headers come
    /// from HttpContext.Current, so they are added only when the call runs on a thread that has an
    /// ASP.NET request context.
    /// </summary>
    public class BearerMessageProcessingHandler : MessageProcessingHandler
    {
        private const string RequestHeader_MsClientSessionId = "x-ms-client-session-id";
        private const string ClaimsSchema_Upn = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/upn";
        private const string ClaimsSchema_Group = "http://schemas.xmlsoap.org/claims/Group";

        /// <summary>
        /// Absolute lifetime of a cached roles value, counted from when the entry is added, not
        /// from its last read.
        /// </summary>
        private const long UserRolesCacheItemExpiryDurationInSeconds = 900; // 15*60 seconds, 15 minutes

        /// <summary>
        /// Read once per application domain when the type is initialized. Only the text "true", in
        /// any letter case, turns role headers off.
        /// </summary>
        private static string IsSkipPassingUserRolesInHeaderSetting = ConfigurationManager.AppSettings["SelbeLix.VConnect.IsSkipPassingUserRolesInHeader"];

        /// <summary>
        /// MemoryCache.Default is shared by every instance of this handler, and its entries live
        /// alongside any others placed in the default cache.
        /// </summary>
        private static readonly ObjectCache UserRolesCache = MemoryCache.Default;
        private static readonly object UserRolesCacheLock = new object();

        /// <summary>
        /// The inner handler receives each request after ProcessRequest has changed it.
        /// </summary>
        public BearerMessageProcessingHandler(HttpMessageHandler innerHandler)
            : base(innerHandler)
        {
        }

        protected override HttpRequestMessage ProcessRequest(HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
        {
            // The token is set before the user check, so it is sent even when there is no current
            // user. An empty or whitespace token leaves any existing Authorization header as it
            // is.
            var token = AuthenticationHelper.GetPrincipalBearerToken();
            if (!String.IsNullOrWhiteSpace(token))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }

            if (HttpContext.Current == null || HttpContext.Current.User == null || HttpContext.Current.User.Identity == null)
            {
                // fail fast as there is no user in the context
                return request;
            }

            IEnumerable<string> existingValues = null;
            // A username header already on the request is kept; otherwise the identity's name is
            // added without header validation.
            if (request.Headers.TryGetValues("x-vconnect-username", out existingValues) == false)
            {
                request.Headers.TryAddWithoutValidation("x-vconnect-username", HttpContext.Current.User.Identity.Name);
            }

            // No need to send userroles to vconnect directly.
            if (!string.IsNullOrEmpty(IsSkipPassingUserRolesInHeaderSetting) && IsSkipPassingUserRolesInHeaderSetting.Equals("true", StringComparison.OrdinalIgnoreCase))
                return request;

            // The session id is read from the incoming ASP.NET request, not the outgoing one.
            // Without it no role header is sent, because it forms part of the cache key.
            var clientSessionId = HttpContext.Current.Request.Headers[RequestHeader_MsClientSessionId];
            if (String.IsNullOrEmpty(clientSessionId))
            {
                return request;
            }
            // Any roles header already on the outgoing request is dropped first. From here on the
            // request carries either the freshly computed value or none.
            if (request.Headers.TryGetValues("x-vconnect-userroles", out existingValues))
            {
                // Remove the existing entry before adding the current user roles.
                request.Headers.Remove("x-vconnect-userroles");
            }

            var userRolesValue = GetUserRolesFromClaims(clientSessionId);
            if (userRolesValue != null)
            {
                request.Headers.TryAddWithoutValidation("x-vconnect-userroles", userRolesValue);
            }

            return request;
        }

        /// <summary>
        /// Get user roles from the claims of the current identity.
        /// </summary>
        /// <returns>
        /// Compressed base64 string representing user roles. If unable to find user roles, return null.
        /// </returns>
        private string GetUserRolesFromClaims(string clientSessionId)
        {
            string userRoles = null;

            clientSessionId = clientSessionId.ToLowerInvariant();
            var userName = HttpContext.Current.User.Identity.Name ?? string.Empty;
            // The name's length prefix keeps keys distinct when names or session ids contain
            // colons: user "a:b" with session "c" gives "3:a:b:c", while user "a" with session
            // "b:c" gives "1:a:b:c". Lowercasing makes "Ann" with session "AB" and "ann" with "ab"
            // share one entry.
            var cacheKey = userName.Length.ToString(System.Globalization.CultureInfo.InvariantCulture) + ":" + userName.ToLowerInvariant() + ":" + clientSessionId;
            var cachedUserRoles = UserRolesCache.Get(cacheKey);
            // Only non-empty strings are ever stored, so a hit returns at once, while a miss
            // recomputes from claims.
            if (cachedUserRoles != null)
            {
                userRoles = cachedUserRoles.ToString();
                if (!string.IsNullOrEmpty(userRoles))
                    return userRoles;
            }

            string upn = null;
            IList<String> groups = null;
            // An identity whose base type has an "originalIdentity" field goes down the reflection
            // path. There, roles come only from that field. If reading it throws, no roles are sent.
            // Other identities use the principal's claims.
            Type baseType = HttpContext.Current.User.Identity.GetType().BaseType;
            // The field is looked up only on the identity's immediate base type, not on its own
            // type or on further ancestors.
            if (baseType != null && baseType.GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Any(f => f.Name.Equals("originalIdentity", StringComparison.OrdinalIgnoreCase)))
            {
                // Use reflection to get the original identity field value.
                try
                {
                    FieldInfo[] fieldInfos = baseType.GetFields(BindingFlags.NonPublic |
                                                                BindingFlags.Instance);
                    foreach (FieldInfo info in fieldInfos)
                    {
                        if (info.Name.Equals("originalIdentity", StringComparison.OrdinalIgnoreCase))
                        {
                            var originalIdentity = info.GetValue(HttpContext.Current.User.Identity) as System.Security.Claims.ClaimsIdentity;
                            // A field value that is not a ClaimsIdentity, or an identity with no
                            // claim of its name claim type, ends the loop with userRoles still
                            // null.
                            if (originalIdentity == null || !TryGetIdentityClaims(originalIdentity, out upn, out groups))
                            {
                                break;
                            }
                            // Group values are joined with semicolons. A name claim with no group
                            // claims gives an empty string, which is returned but neither
                            // compressed nor cached.
                            userRoles = string.Join(";", groups);
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // A principal that is not a ClaimsPrincipal yields no roles.
                var user = HttpContext.Current.User as System.Security.Claims.ClaimsPrincipal;
                if (user != null)
                {
                    TryGetPrincipalClaims(user, out upn, out groups);

                    // Collect the first role claim of each identity.
                    var rhsRoleClaims = new List<Claim>();
                    foreach (var ci in user.Identities)
                    {
                        if (ci.HasClaim(c => ( c.Type == ci.RoleClaimType )))
                        {
                            // Only the first claim of each identity's own role claim type is
                            // taken. With one identity holding roles A and B and another holding
                            // C, the result is "A:C". Identities without a role claim are skipped,
                            // and values are joined with colons, unlike the semicolons of the
                            // reflection path.
                            rhsRoleClaims.Add(ci.Claims.First(c => ( c.Type == ci.RoleClaimType )));
                        }
                    }
                    if (rhsRoleClaims.Count > 0)
                    {
                        userRoles = string.Join(":", rhsRoleClaims.Select(rc => rc.Value));
                    }
                }
            }
            if (!String.IsNullOrEmpty(userRoles))
            {
                // Compress the header value to a base64 string
                try
                {
                    // If CompressToBase64String throws, the plain joined string is cached and sent
                    // instead, so the header may hold either form.
                    userRoles = userRoles.CompressToBase64String();
                }
                catch (Exception)
                {
                    // Continue with the uncompressed string.
                }

                // Cache user roles for 15 minutes.
                var userRolesExpiryTimeUtc = DateTimeOffset.Now.AddSeconds(UserRolesCacheItemExpiryDurationInSeconds);
                // ObjectCache.Add keeps an existing entry. When two requests for the same key
                // race, the first stored value stays until it expires.
                UserRolesCache.Add(cacheKey, userRoles, userRolesExpiryTimeUtc);
            }
            return userRoles;
        }

        ///<summary>
        /// List of claim types we care about
        /// http://schemas.microsoft.com/ws/2008/06/identity/claims/role
        /// http://schemas.xmlsoap.org/claims/Group
        ///</summary>
        private bool TryGetIdentityClaims(System.Security.Claims.ClaimsIdentity claimsIdentity, out string upn, out IList<string> groups)
        {
            // Out parameters must be assigned on every path, and both stay null whenever the
            // method returns false.
            upn = null;
            groups = null;

            if (claimsIdentity == null || claimsIdentity.Claims == null)
            {
                return false;
            }

            // The claims are copied into a list once, so TryGetClaims can scan them twice.
            var claims = claimsIdentity.Claims.ToList();
            var nameClaimType = claimsIdentity.NameClaimType;
            var roleClaimType = claimsIdentity.RoleClaimType;
            if (TryGetClaims(ref upn, ref groups, claims, nameClaimType, roleClaimType) == false)
            {
                return false;
            }

            return true;
        }
        ///<summary>
        /// List of claim types we care about
        /// http://schemas.microsoft.com/ws/2008/06/identity/claims/role
        /// http://schemas.xmlsoap.org/claims/Group
        ///</summary>
        private static bool TryGetClaims(ref string upn, ref IList<string> groups, IList<Claim> claims, string nameClaimType, string roleClaimType)
        {
            // The first claim of the identity's name claim type, ignoring case, supplies upn.
            // Without one the method fails before groups are set.
            var upnClaim = claims.FirstOrDefault(c => nameClaimType.Equals(c.Type, StringComparison.OrdinalIgnoreCase));
            if (upnClaim == null)
            {
                return false;
            }

            upn = upnClaim.Value;
            // Groups match the identity's role claim type, the Group schema or the bare type
            // "group". This Contains is the LINQ overload that takes a comparer, so the set is
            // scanned case-insensitively instead of through its own case-sensitive lookup.
            var roleClaimTypes = new HashSet<string>(new[] { roleClaimType, ClaimsSchema_Group, "group" });
            groups = claims.Where(c => roleClaimTypes.Contains(c.Type, StringComparer.OrdinalIgnoreCase))
                                   .Select(c => c.Value)
                                   .ToList();

            return true;
        }


        private static bool TryGetPrincipalClaims(ClaimsPrincipal claimsPrincipal, out string upn, out IList<string> groups)
        {
            upn = null;
            groups = null;

            // Unauthenticated principals are rejected before any claim is read.
            if (claimsPrincipal == null || claimsPrincipal.Identity == null || claimsPrincipal.Claims == null || claimsPrincipal.Identity.IsAuthenticated == false)
            {
                return false;
            }

            // Unlike TryGetClaims, this looks for the fixed UPN claim type and counts only
            // Group-schema claims as groups, across all of the principal's identities.
            var upnClaim = claimsPrincipal.Claims.FirstOrDefault(c => c.Type.Equals(ClaimsSchema_Upn, StringComparison.OrdinalIgnoreCase));
            if (upnClaim == null)
            {
                return false;
            }

            upn = upnClaim.Value;
            groups = claimsPrincipal.Claims.Where(c => c.Type.Equals(ClaimsSchema_Group, StringComparison.OrdinalIgnoreCase))
                                           .Select(c => c.Value)
                                           .ToList();

            return true;
        }

        /// <summary>
        /// MessageProcessingHandler requires this override, and responses are returned untouched.
        /// </summary>
        protected override HttpResponseMessage ProcessResponse(HttpResponseMessage response, System.Threading.CancellationToken cancellationToken)
        {
            return response;
        }
    } // BearerMessageProcessingHandler
} // SelbeLix.TenantExtension
