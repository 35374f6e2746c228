/*
 * Pairs a settings id with wizard text held as JSON.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts.DynamicUI
{
    public class SettingsUpdateOut
    {
        public string SettingsId { get; set; }
        public string WizardJson { get; set; }
    }
}
