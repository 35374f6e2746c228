/*
 * Marked obsolete in favour of UsageAndBillingSettingsOut; it carries only an error message.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    [System.Obsolete("Use UsageAndBillingSettingsOut")]
    public class AdditionalSettings
    {
        public string ErrorMessage { get; set; }
    }
}
