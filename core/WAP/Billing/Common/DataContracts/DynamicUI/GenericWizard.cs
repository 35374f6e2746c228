using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.DataContracts.DynamicUI
{
    /// <summary>
    /// Steps is not initialised, so it is null until set.
    /// </summary>
    public class GenericWizard
    {
        public List<WizardStep> Steps { get; set; }
        public string Size { get; set; } //Size of the Wizard: Small, BigStepsSmallFrame, Big
    }
}
