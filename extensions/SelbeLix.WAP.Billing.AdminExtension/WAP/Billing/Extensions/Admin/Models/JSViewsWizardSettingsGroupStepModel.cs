/*
 * Exposes one step of a settings group's wizard through IJSViewsWizardStepModel. The constructor
 * doesn't set StepIndex, so it starts at 0. Step, and SettingsGroupName through it, re-read the
 * wizard from Settings on each access.
 */
using SelbeLix.Billing.WAP.Services;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.DataContracts.DynamicUI;
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.WAP.Billing.Extensions.Admin.Models
{
    public class JSViewsWizardSettingsGroupStepModel : IJSViewsWizardStepModel
    {
        public SettingsGroupOut Settings { get; set; }

        public string SettingsGroupName => Step.SettingsGroupName;

        public GenericWizard Wizard => Settings.GetUIDefinition();

        public int StepIndex { get; set; }

        public WizardStep Step => Wizard.Steps[StepIndex];

        public JSViewsWizardSettingsGroupStepModel(SettingsGroupOut settings)
        {
            Settings = settings;
        }
    }
}
