/*
 * Builds the JSON payloads for license activation, trial requests and e-mail confirmation,
 * optionally Base64-encoded as UTF-8 text, and derives a machine id from host properties. Each
 * payload method fills an anonymous object whose property names become the JSON field names, then
 * passes it through ConvertToString. The response classes below carry the server's replies.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace SelbeLix.License
{
    /// <summary>
    /// Builds the texts sent to the licensing server (activation, trial request, e-mail confirmation)
    /// and the machine id an activation is bound to.
    /// </summary>
    public static class Lutil
    {
        public static string GetHwId()
        {
            // Joins the values with "|", e.g. "HOST|8|Win32NT|True", so the id changes when the
            // machine name, core count, platform or bitness changes.
            string source = string.Join("|", Environment.MachineName, Environment.ProcessorCount, Environment.OSVersion.Platform, Environment.Is64BitOperatingSystem);
            using (var sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(source));
                // Keeps only the first 16 of the 32 hash bytes, giving 32 upper-case hex
                // characters once the dashes are removed.
                return BitConverter.ToString(hash, 0, 16).Replace("-", string.Empty);
            }
        }

        public static string Encode(string text)
        {
            // A null text encodes as the Base64 of an empty string, which is itself empty.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? string.Empty));
        }

        public static string Decode(string text)
        {
            // Input that is not valid Base64 makes FromBase64String throw a FormatException, which
            // is not caught here.
            return Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }

        public static string ConvertToString<T>(T input, bool encode)
        {
            // The anonymous type's property names become the JSON field names, so renaming a
            // property changes what the server receives.
            string json = JsonConvert.SerializeObject(input);
            return encode ? Encode(json) : json;
        }

        public static string ActivationInputToString(string licenseKey, string machineId, string emailId, bool includeVersion, string recaptchaResponse, bool encode)
        {
            // When includeVersion is false, InstalledVersion is null and still appears in the
            // JSON.
            var input = new
            {
                LicenseKey = licenseKey,
                MachineId = machineId,
                EmailId = emailId,
                InstalledVersion = includeVersion ? GetInstalledVersion() : null,
                RecaptchaResponse = recaptchaResponse
            };
            return ConvertToString(input, encode);
        }

        public static string TrialLicenseInputToString(string companyName, string emailId, string firstName, string lastName, string designation, string contactPhone,
            string machineId, string redirectUrl, string userName, string recaptchaResponse, bool includeVersion, object trialLicense, bool encode)
        {
            var input = new
            {
                CompanyName = companyName,
                EmailId = emailId,
                FirstName = firstName,
                LastName = lastName,
                Designation = designation,
                ContactPhone = contactPhone,
                MachineId = machineId,
                RedirectUrl = redirectUrl,
                UserName = userName,
                RecaptchaResponse = recaptchaResponse,
                InstalledVersion = includeVersion ? GetInstalledVersion() : null,
                TrialLicense = trialLicense
            };
            return ConvertToString(input, encode);
        }

        public static string EmailConfirmationInputToString(string userId, string code, string requestId, string userName, string machineId, bool encode)
        {
            var input = new { UserId = userId, Code = code, RequestId = requestId, UserName = userName, MachineId = machineId };
            return ConvertToString(input, encode);
        }

        private static string GetInstalledVersion()
        {
            return (Assembly.GetEntryAssembly() ?? typeof(Lutil).Assembly).GetName().Version.ToString();
        }
    }

    /// <summary>
    /// Outcome of an activation request, carried in ActivationInfoOut.Status.
    /// </summary>
    public enum LicenseServiceRequestStatus
    {
        Success,
        ActivationFailedDuetoBrokenLicense,
        ActivationFailedDuetoUnavailableLicense,
        ActivationExpiryEnded,
        UnknownFailure
    }

    /// <summary>
    /// Licensing server's answer to an activation: the activation file content, or an error.
    /// </summary>
    public class ActivationInfoOut
    {
        public LicenseServiceRequestStatus Status { get; set; }
        public string ErrorMessage { get; set; }
        public string Content { get; set; }
        public string AvailableProductLatestVersion { get; set; }
    }

    /// <summary>
    /// Licensing server's answer to a trial request or extension.
    /// </summary>
    public class TrialLicenseRequestOut
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public string Content { get; set; }
    }

    /// <summary>
    /// Licensing server's answer to an e-mail confirmation.
    /// </summary>
    public class TrialLicenseInfoOut
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public string Content { get; set; }
    }
}
