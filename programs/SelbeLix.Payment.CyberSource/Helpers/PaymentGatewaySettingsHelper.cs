/*
 * Loads all app settings from the payment repository and wraps them in a SettingsReader to build
 * PaymentGatewaySettings.
 */
using System.Collections.Generic;
using System.Linq;
using SelbeLix.Billing.WAP.Settings;
using SelbeLix.Payment.Persistence.Sql;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.Payment.CyberSource.Helpers
{
    internal class PaymentGatewaySettingsHelper
    {
        public static PaymentGatewaySettings GetPaymentGatewaySettings(IPaymentRepositoryFactory _factory)
        {
            IList<IAppSettingData> result;
            using (IPaymentRepository db = _factory.Create())
            {
                // ToList materializes the rows before the repository is disposed at the end of the
                // using block.
                result = db.GetAppSettings().ToList();
            }

            return new PaymentGatewaySettings(new SettingsReader(result));
        }
    }
}
