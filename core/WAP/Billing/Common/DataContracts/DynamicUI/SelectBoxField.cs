/*
 * A select-box field whose Options pair a displayed name with a stored value. Type yields
 * SelectBox, and Options starts null.
 */
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.DataContracts.DynamicUI
{
    public class SelectBoxField : StepField
    {
        public List<SelectOption> Options { get; set; }
    }

    public class SelectOption
    {
        public string DisplayName { get; set; }
        public string Value { get; set; }

        public SelectOption(string displayName, string value)
        {
            DisplayName = displayName;
            Value = value;
        }
    }
}
