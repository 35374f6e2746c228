/*
 * Base type for wizard form fields, holding the identity, display, validation and binding data
 * they share.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts.DynamicUI
{
    public abstract class StepField
    {
        /// <summary>
        /// Built from the runtime class name with Field removed, e.g. StringField gives String.
        /// Replace removes every occurrence, so renaming a subclass changes this value.
        /// </summary>
        public string Type
        {
            get { return GetType().Name.Replace("Field", ""); }
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public string Label { get; set; }
        public string DataLink { get; set; }
        public bool IsReadonly { get; set; }
        public bool IsDisabled { get; set; }
        public bool IsHidden { get; set; }
        public bool IsRequired { get; set; }
        public string RequiredMessage { get; set; }
        public string EntityPropertyPath { get; set; }
        public string HelpText { get; set; }
        public string Value { get; set; }
    }
}
