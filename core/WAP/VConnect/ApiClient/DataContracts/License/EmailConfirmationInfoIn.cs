/*
 * Request and response shapes for the license flows: confirming an email with a user id, code and
 * request id; asking for a trial license with contact details; and activating a license key.
 * Text-only outputs return the confirmation, license or activation text to the caller.
 */
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts.License
{
    public class EmailConfirmationInfoIn
    {
        public string UserId { get; set; }

        public string Code { get; set; }

        public string RequestId { get; set; }
    }

    public class EmailConfirmationTextOut
    {
        public string EmailConfirmationText { get; set; }
    }

    public class TrialLicenseResponse
    {
        public string Message { get; set; }

        /// <summary>
        /// Message goes with this flag, so a caller can show the text for a failed request as well
        /// as for a successful one.
        /// </summary>
        public bool IsSuccess { get; set; }
    }

    public class TrialLicenseRequestInfoIn
    {
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string CompanyName { get; set; }

        public string Designation { get; set; }

        public string EmailId { get; set; }

        public string ContactPhone { get; set; }

        /// <summary>
        /// Both the trial request and ActivationInfoIn carry this response string alongside the
        /// user's details.
        /// </summary>
        public string RecaptchaResponse { get; set; }
        public string RedirectUrl { get; set; }
    }

    public class LicenseTextOut
    {
        public string LicenseText { get; set; }
    }

    public class ActivationInfoIn
    {

        public string LicenseKey { get; set; }

        public string EmailId { get; set; }

        public string RecaptchaResponse { get; set; }
    }

    public class ActivationTextOut
    {
        public string ActivationKey { get; set; }
    }
}
