/*
 * Exchanges OAuth2 credentials for tokens at a tenant-specific token endpoint. One public path
 * trades an authorization code for a refresh token, and the other trades a refresh token for a
 * full authentication response. Both build the same URL, fill a form-encoded body, post it and
 * deserialize the JSON reply with the shared serializer settings. Failures are logged under the
 * Csp provider name and rethrown as SelbeLixOpError carrying the caught message. The refresh-token
 * path blocks on the async helpers with .Result, while the auth-code path awaits them.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace SelbeLix.Csp.Provider.PartnerCenter
{
    public static class CspMFAHelper
    {
        #region Fields
        /// <summary>
        /// Shared by every reply parse: ISO dates are read as UTC and JSON nulls leave properties
        /// at their defaults.
        /// </summary>
        private static JsonSerializerSettings serializerSettings = new JsonSerializerSettings()
        {
            DateFormatHandling = DateFormatHandling.IsoDateFormat,
            DateTimeZoneHandling = DateTimeZoneHandling.Utc,
            NullValueHandling = NullValueHandling.Ignore,
            ReferenceLoopHandling = ReferenceLoopHandling.Serialize
        };
        #endregion

        #region Helpers

        public static AuthenticationResponse GetAccesTokenfromRefreshToken(MFAParams mfaParams)
        {
            string loginUrl = ConstructLoginUrl(mfaParams);
            try
            {
                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, new Uri(loginUrl)))
                {
                    // Blocking on .Result wraps any failure in an AggregateException, so the
                    // logged ex.Message is the aggregate's text rather than the inner error's.
                    return ReadResponse(SendRequest(CreateAccessTokenRequest(mfaParams), request).Result).Result;
                }
            }
            catch (Exception ex)
            {
                string errMessage = "Error fetching Access token from Refresh Token.\n" + ex.Message;
                Log.WriteError(EnumProvider.Csp.ToString(), errMessage);
                throw new SelbeLixOpError(errMessage);
            }
        }
        /// <summary>
        /// The parts are joined as given, so authority "A" and domain "d" give "A/d/oauth2/token",
        /// and an authority ending in "/" yields a double slash.
        /// </summary>
        private static string ConstructLoginUrl(MFAParams mfaParams)
        {
            return mfaParams.AuthenticationAuthorityEndpoint + "/" + mfaParams.Domain + "/oauth2/token";
        }

        public async static Task<string> GetRefreshTokenFromAuthCode(MFAParams mfaParams)
        {
            var loginUrl = ConstructLoginUrl(mfaParams);
            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, new Uri(loginUrl)))
            {
                var content = CreateRequest(mfaParams);
                try
                {
                    var response = await SendRequest(content, request);
                    // Only the refresh token is kept from the reply; any access token in the same
                    // response is dropped.
                    return (await ReadResponse(response)).RefreshToken;

                }
                catch (Exception ex)
                {
                    string errMessage = "Error fetching Refresh Token from Auth Code.\n" + ex.Message;
                    Log.WriteError(EnumProvider.Csp.ToString(), errMessage);
                    throw new SelbeLixOpError(errMessage);
                }
            }
        }

        private async static Task<AuthenticationResponse> ReadResponse(HttpResponseMessage response)
        {
            // The body is parsed only for a success status code. ConfigureAwait(false) keeps the
            // continuation off the caller's context, so the blocking .Result caller does not wait
            // on itself.
            string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                throw new SelbeLixOpError("Token endpoint returned status " + (int)response.StatusCode + ".\n" + body);
            return JsonConvert.DeserializeObject<AuthenticationResponse>(body, serializerSettings);
        }

        private async static Task<HttpResponseMessage> SendRequest(Dictionary<string, string> content, HttpRequestMessage request)
        {
            // The form body is attached to the caller's request here; the caller's using block
            // disposes that request after the send.
            request.Content = new FormUrlEncodedContent(content);
            return await new HttpClient().SendAsync(request).ConfigureAwait(false);
        }

        private static Dictionary<string, string> CreateRequest(MFAParams mfaParams)
        {
            // Authorization-code grant form; grant_type comes from the enum's description, so
            // GrantType must name the code grant for the endpoint to accept this body.
            return new Dictionary<string, string>
            {
                { "resource", mfaParams.ResourceUrl },
                { "client_id", mfaParams.AuthenticationApplicationId },
                { "client_secret", mfaParams.ApplicationSecret },
                { "grant_type", mfaParams.GrantType.GetEnumDescription() },
                { "code", mfaParams.AuthenticationCode },
                { "redirect_uri",  mfaParams.RedirectUrl }
            };
        }

        private static Dictionary<string, string> CreateAccessTokenRequest(MFAParams mfaParams)
        {
            var result = new Dictionary<string, string>
            {
                { "client_id", mfaParams.AuthenticationApplicationId },
                { "grant_type", mfaParams.GrantType.GetEnumDescription() },
                { "refresh_token", mfaParams.RefreshToken },
                { "resource", mfaParams.ResourceUrl }
            };
            // The secret is sent only when one is configured, so a client with no secret posts
            // just the four fields above.
            if (!string.IsNullOrEmpty(mfaParams.ApplicationSecret))
                result.Add("client_secret", mfaParams.ApplicationSecret);

            return result;
        }
        #endregion
    }
}
