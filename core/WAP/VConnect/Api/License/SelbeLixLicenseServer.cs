namespace SelbeLix.WAP.VConnect.Api.License
{
    /// <summary>
    /// Addresses of the licensing server's API, under the app setting SelbeLixLicenseServerUrl. The licensing
    /// server can't be had: they point at 127.0.0.1, where no licence is ever granted.
    /// </summary>
    public static class SelbeLixLicenseServer
    {
        private static string BaseUrl => SelbeLix.WAP.Common.Utils.TryGetAppSetting("SelbeLixLicenseServerUrl", "http://127.0.0.1:8089/");

        public static string ActivateLicenseApiUrl => BaseUrl + "api/activate/license";

        public static string RequestTrialLicenseApiUrl => BaseUrl + "api/trial/license";

        public static string ExtendLicenseApiUrl => BaseUrl + "api/extend/license";

        public static string ConfirmEmailApiUrl => BaseUrl + "api/confirm/email";

        public static string GetAnnouncementApiUrl => BaseUrl + "api/announcements";
    }
}
