/*
 * Plain data classes for a multi-step wizard: a GenericWizard holds a list of WizardStep, and each
 * step has headers and a list of StepField. Each StepField subclass fixes its Type as number,
 * string or selectbox, so code reading a field can tell its kind and then read the matching range,
 * length, pattern or option settings. No class validates input or sets defaults, so every list
 * property starts out null.
 */
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts.Wizard
{
    public class GenericWizard
    {
        public List<WizardStep> Steps { get; set; }

        public string Size { get; set; }
    }

    public class WizardStep
    {
        public string Header { get; set; }

        public string SubHeader { get; set; }

        public List<StepField> Fields { get; set; }
    }

    /// <summary>
    /// Type has no setter and is fixed by each subclass, so adding a new kind of field means adding
    /// a new subclass.
    /// </summary>
    public abstract class StepField
    {
        public abstract string Type { get; }

        public string Id { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public bool IsRequired { get; set; }

        public string RequiredMessage { get; set; }
    }

    public class NumberField : StepField
    {
        public override string Type
        {
            get { return "number"; }
        }

        public int? RangeMin { get; set; }

        public int? RangeMax { get; set; }

        public string RangeMessage { get; set; }
    }

    public class StringField : StepField
    {
        public override string Type
        {
            get { return "string"; }
        }

        public int? MinLength { get; set; }

        public int? MaxLength { get; set; }

        public string LengthMessage { get; set; }

        public string RegEx { get; set; }

        public string RegExMessage { get; set; }
    }

    public class SelectBox : StepField
    {
        public override string Type
        {
            get { return "selectbox"; }
        }

        public List<SelectOption> Options { get; set; }
    }

    public class SelectOption
    {
        public string DisplayName { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// Takes the display name first and the value second, so swapping the arguments silently
        /// swaps what is shown and what is stored.
        /// </summary>
        public SelectOption(string displayName, string value)
        {
            this.DisplayName = displayName;
            this.Value = value;
        }
    }
}
