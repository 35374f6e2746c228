using System.Linq;

namespace SelbeLix.WAP.Billing.Common
{
    /// <summary>
    /// This class contains the user friendly error messages.
    /// </summary>
    public static class ErrorMessageConstants
    {
        /// <summary>
        /// Error that gets displayed on the UI, when we are not able to fetch the Refresh token from the auth code.
        /// </summary>
        public const string ErrorFetchingMfaRefreshToken = "Error fetching Refresh Token from Auth Code.";

        /// <summary>
        /// Error that gets displayed on the UI, when we are not able to fetch the Access token from the Refresh token.
        /// </summary>
        public const string ErrorFetchingMfaAccessToken = "Error fetching Access token from Refresh Token.";

        /// <summary>
        /// Error that gets displayed on the UI, when we are not able to save the session states to the database.
        /// </summary>
        public const string MfaSessionStateMismatchError = "Error saving the partner consent. Session state doesn't match.";

        /// <summary>
        /// Error that gets displayed on the UI, when we are not able to initialize the settings service.
        /// </summary>
        public const string ErrorInitiatingSettingsService = "Settings Service Initialization error.";
    }
}
