/*
 * Describes a wizard step view: the settings group name, its GenericWizard, a settable index and
 * the step.
 */
using SelbeLix.WAP.Billing.Common.DataContracts.DynamicUI;

namespace SelbeLix.WAP.Billing.Extensions.Admin.Models
{
    public interface IJSViewsWizardStepModel
    {
        string SettingsGroupName { get; }

        GenericWizard Wizard { get; }

        int StepIndex { get; set; }

        WizardStep Step { get; }
    }
}
