/*
 * Describes one step of a GenericWizard through its name, its WizardStep and a StepIndex that
 * callers can set.
 */
using SelbeLix.WAP.Billing.Api.Models;
using SelbeLix.WAP.Billing.Common.DataContracts.DynamicUI;

namespace SelbeLix.WAP.Billing.Api.Models
{
    public interface IJSViewsWizardStepModel
    {
        string StepName { get; }
        GenericWizard Wizard { get; }
        int StepIndex { get; set; }
        WizardStep Step { get; }
    }
}
