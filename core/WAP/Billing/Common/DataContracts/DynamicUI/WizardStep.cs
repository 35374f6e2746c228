/*
 * One wizard step: its headers, the fields it shows, completion and no-op flags, an optional HTML
 * template and entity JSON.
 */
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.DataContracts.DynamicUI
{
    public class WizardStep
    {
        public string SettingsGroupName { get; set; } //Group using this SettingsGroupName 
        public string Name { get; set; } //Name of the Step    
        public string Header { get; set; } //aka Title
        public string SubHeader { get; set; }
        /// <summary>
        /// Typed as the abstract base, so it can hold any mix of field subclasses.
        /// </summary>
        public List<StepField> Fields { get; set; }
        public bool IsNoOp { get; set; }
        public bool IsCompleted { get; set; }
        public string HtmlTemplate { get; set; }
        public string EntityJson { get; set; }
    }
}
