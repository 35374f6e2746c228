/*
 * Exposes one wizard step, like the settings-group model, but built on a settings update result
 * whose GetWizard supplies the steps. StepIndex starts at 0 and selects the Step whose
 * SettingsGroupName is exposed.
 */
using SelbeLix.Billing.WAP.Services;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.DataContracts.DynamicUI;

namespace SelbeLix.WAP.Billing.Extensions.Admin.Models
{
    public class JSViewsWizardStepModel : IJSViewsWizardStepModel
    {
        public SettingsUpdateOut Settings { get; set; }

        public string SettingsGroupName => Step.SettingsGroupName;

        public GenericWizard Wizard => Settings.GetWizard();

        public int StepIndex { get; set; }

        public WizardStep Step => Wizard.Steps[StepIndex];

        public JSViewsWizardStepModel(SettingsUpdateOut settings)
        {
            Settings = settings;
        }
    }
}
