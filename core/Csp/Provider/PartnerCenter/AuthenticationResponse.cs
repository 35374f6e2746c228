using System;
using Newtonsoft.Json;

namespace SelbeLix.Csp.Provider.PartnerCenter
{
    /// <summary>
    /// The token endpoint's reply to a refresh-token or authorization-code request.
    /// </summary>
    public class AuthenticationResponse
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        /// <summary>
        /// Lifetime of the access token in seconds, as the endpoint sends it.
        /// </summary>
        [JsonProperty("expires_in")]
        public long ExpiresIn { get; set; }
    }

    public static class AuthenticationResponseExtensions
    {
        /// <summary>
        /// The moment a token that lives this many seconds from now expires.
        /// </summary>
        public static DateTimeOffset GetExpiry(this long expiresInSeconds)
        {
            return DateTimeOffset.UtcNow.AddSeconds(expiresInSeconds);
        }
    }
}
