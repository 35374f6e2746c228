/*
 * Admin settings view model: the registration endpoint fields inherited from
 * BillingRPEndpointModel, plus the provider's DB settings.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Exceptions;

namespace SelbeLix.WAP.Billing.AdminExtension.Models
{
    public class AdminSettingsModel : BillingRPEndpointModel
    {
        public RPSettings DBSettings { get; set; }

        public AdminSettingsModel()
        {
            DBSettings = new RPSettings();
        }

        /// <summary>
        /// Copies rpEp's values through DataMapper. Unlike the parameterless constructor, it
        /// doesn't create DBSettings, and a null rpEp leaves every property at its default.
        /// </summary>
        public AdminSettingsModel(BillingRPEndpointModel rpEp)
        {
            if (rpEp == null)
                return;

            DataMapper.Map(rpEp, this);
        }
    }
}
