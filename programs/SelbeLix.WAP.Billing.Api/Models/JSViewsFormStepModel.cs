using SelbeLix.WAP.Billing.Common.DataContracts.DynamicUI;

namespace SelbeLix.WAP.Billing.Api.Models
{
    /// <summary>
    /// One form step of a dynamic-UI wizard (payment profile or payment forms), as handed to the
    /// JSViews step template: the form's id, title and step name, the wizard and the URL the form
    /// posts to.
    /// </summary>
    public class JSViewsFormStepModel : IJSViewsWizardStepModel
    {
        public string FormId { get; }

        public string Title { get; }

        public string StepName { get; }

        public GenericWizard Wizard { get; }

        public int StepIndex { get; set; }

        public WizardStep Step => Wizard.Steps[StepIndex];

        public string PostUrl { get; set; }

        public JSViewsFormStepModel(string formId, string title, string stepName, GenericWizard wizard)
        {
            FormId = formId;
            Title = title;
            StepName = stepName;
            Wizard = wizard;
        }
    }
}
