/*
 * Builds WHMCS auto-login links. On first use it reads the login URL, shared key and minute offset
 * into static fields shared by all instances. Each link then carries a timestamp and a SHA-1 hash
 * of email, timestamp and key, appended to the stored login URL as query parameters.
 */
using System;
using System.Linq;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Common;
using SelbeLix.Billing.WAP.Services.Contracts;
using SelbeLix.WAP.Billing.Common.CommonServices.API;
using SelbeLix.Billing.WAP.Settings;
using System.Web;

namespace SelbeLix.Billing.WAP.Services
{
    public class WhmcsProviderService : IWhcmsProviderService
    {
        private readonly ISelbeLixBillingRepositoryFactory _repositoryFactory;
        public WhmcsProviderService(ISelbeLixBillingRepositoryFactory repositoryFactory)
        {
            _repositoryFactory = repositoryFactory;
        }

        /// <summary>
        /// Static, so the values are loaded once per process and shared by every instance,
        /// whichever repository factory it was built with.
        /// </summary>
        static string WhmcsUrl;
        static string autoAuthKey;
        static bool isInitialized;
        static int autoAuthMinutesToAdd;

        void InitWHMCSSettings()
        {
            if (isInitialized)
                return;

            const string NoSettingsExceptionMessage = "No matching WHMCS '{0}' Setting found in the database. Please contact the administrator to get this issue resolved.";
            var reader = new SettingsReader();
            // When the setting is absent the offset is -2 minutes, which moves the timestamp two
            // minutes into the past.
            autoAuthMinutesToAdd = reader.GetInt("WHMCS", "AutoAuthMinutesToAdd", -2);
            using (var repo = _repositoryFactory.Create())
            {
                var settings = repo.GetAppSettings(settingsGroup: "WHMCS").ToList();
                isInitialized = true;

                // Each required key must exist in the WHMCS group; a missing key raises
                // SelbeLixOpError naming it.
                var tenantLoginUrlSetting = settings.FirstOrDefault(x => x.Key == "TenantLoginUrl");
                if (tenantLoginUrlSetting == null)
                    throw new SelbeLixOpError(string.Format(NoSettingsExceptionMessage, "TenantLoginUrl"));

                WhmcsUrl = tenantLoginUrlSetting.Value;

                var key = settings.FirstOrDefault(x => x.Key == "AutoAuthKey");
                if (key == null)
                    throw new SelbeLixOpError(string.Format(NoSettingsExceptionMessage, "AutoAuthKey"));

                autoAuthKey = key.Value;
            }
        }

        public string GetWHMCSAutoAuthLink(string emailId, string gotoPage)
        {
            InitWHMCSSettings();

            var unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // The time is counted in seconds since the Unix epoch after the offset is applied,
            // then truncated to int. For example, at 1,000,000,000 seconds with an offset of -2,
            // the timestamp is 999,999,880.
            var timeInUnixEpoch = (DateTime.UtcNow.AddMinutes(autoAuthMinutesToAdd) - unixEpoch).TotalSeconds;
            // The hash input is the raw email, the integer timestamp and the key joined with no
            // separator, so the same integer must appear in both the hash and the query.
            var hash = EncryptionHelpers.ComputeSHA1Hash(emailId + (int)timeInUnixEpoch + autoAuthKey);
            var courtesyAuthPageParams = string.Format("?email={0}&timestamp={1}&hash={2}&goto={3}", HttpUtility.UrlEncode(emailId), HttpUtility.UrlEncode(((int)timeInUnixEpoch).ToString()), HttpUtility.UrlEncode(hash), HttpUtility.UrlEncode(gotoPage));
            // The parameters begin with "?", so the stored login URL is expected to have no query
            // string of its own.
            return WhmcsUrl + courtesyAuthPageParams;
        }
    }
}
