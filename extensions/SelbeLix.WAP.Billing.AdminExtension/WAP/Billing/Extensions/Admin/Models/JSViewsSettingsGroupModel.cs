/*
 * View model for one step of a settings group's wizard. Wizard and Step each call GetUIDefinition
 * on every access, and StepIndex must index an existing step or Step fails.
 */
using SelbeLix.Billing.WAP.Services;
using SelbeLix.WAP.Billing.Common.DataContracts.DynamicUI;
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.WAP.Billing.Extensions.Admin.Models
{
    public class JSViewsSettingsGroupModel
    {
        public SettingsGroupOut Settings { get; set; }

        public int StepIndex { get; set; }

        public GenericWizard Wizard => Settings.GetUIDefinition();

        public WizardStep Step => Settings.GetUIDefinition().Steps[StepIndex];

        public JSViewsSettingsGroupModel(SettingsGroupOut settings, int stepIndex)
        {
            Settings = settings;
            StepIndex = stepIndex;
        }
    }
}
