/*
 * Holds sync switches, the API URL, credentials, portal link options and a product filter, all in
 * category WHMCS. Only Password is marked mandatory, and AutoAuthKey is also flagged sensitive but
 * explicitly not mandatory.
 */
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.Billing.AppSettings.Model
{
    public class WhmcsSettings : BaseSettingsGroupModel
    {
        const string UrlHelpText = @"
                <div> like http://WHMCSServer/whmcs/includes/api.php, <br/> 
                    Make sure the Billing Agent machine IP is added to allowed IP Address in WHMCS Settings </div>";
        
        const string ProductIdHelpText = @"
                <div> comma seperated product Ids from WHMCS, 
                    only these product IDs will auto trigger subscription creation in Azure Pack. Like: 1,2,5,6</div>";


        /// <summary>
        /// Sync from and sync to are separate flags, so either direction can be on without the
        /// other.
        /// </summary>
        [AppSettingKey(Category = "WHMCS", Label = "Sync From Enabled?")]
        public bool SyncFromEnabled { get; set; }

        [AppSettingKey(Category = "WHMCS", Label = "Sync To Enabled?")]
        public bool SyncToEnabled { get; set; }

        [AppSettingKey(Category = "WHMCS", Label = "Show Billing Portal link To Tenants?")]
        public bool ShowBillingPortalLinkToTenant { get; set; }

        [AppSettingKey(Category = "WHMCS", Label = "Url")]
        [AppSettingHelp(UrlHelpText)]
        public string Url { get; set; }

        [AppSettingKey(Category = "WHMCS", Label = "UserName")]
        public string UserName { get; set; }

        [AppSettingKey(Category = "WHMCS", IsSensitiveData = true, Label = "Password", IsMandatory = true)]
        public string Password { get; set; }

        /// <summary>
        /// A plain int with no bound enforced in this class.
        /// </summary>
        [AppSettingKey(Category = "WHMCS", Label = "NextDueDayOnProductActivation")]
        public int NextDueDayOnProductActivation { get; set; }

        [AppSettingKey(Category = "WHMCS", IsSensitiveData = true, Label = "AutoAuthKey", IsMandatory = false)]
        public string AutoAuthKey { get; set; }

        [AppSettingKey(Category = "WHMCS", Label = "TenantLoginUrl")]
        public string TenantLoginUrl { get; set; }

        /// <summary>
        /// One comma-separated string, such as "1,2,5,6" from its help text. Per that text, only
        /// the listed product IDs trigger subscription creation, and nothing here splits or
        /// validates the list.
        /// </summary>
        [AppSettingKey(Category = "WHMCS", Label = "ProductIdCSV")]
        [AppSettingHelp(ProductIdHelpText)]
        public string ProductIdCSV { get; set; }
    }
}
