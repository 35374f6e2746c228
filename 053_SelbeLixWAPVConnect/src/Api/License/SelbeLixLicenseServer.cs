namespace SelbeLix.WAP.VConnect.Api.License
{
    /// <summary>
    /// Addresses of the licensing server's API. The licensing server can't be had: they point at
    /// 127.0.0.1, where no licence is ever granted.
    /// </summary>
    public static class SelbeLixLicenseServer
    {
        private const string BaseUrl = "http://127.0.0.1:8089/";

        public const string ActivateLicenseApiUrl = BaseUrl + "api/activate/license";

        public const string RequestTrialLicenseApiUrl = BaseUrl + "api/trial/license";

        public const string ExtendLicenseApiUrl = BaseUrl + "api/extend/license";

        public const string ConfirmEmailApiUrl = BaseUrl + "api/confirm/email";

        public const string GetAnnouncementApiUrl = BaseUrl + "api/announcements";
    }
}
