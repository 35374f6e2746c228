/*
 * A text field with optional length and pattern checks, plus password and text-area flags.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts.DynamicUI
{
    public class StringField : StepField
    {
        public int? MinLength { get; set; }
        public int? MaxLength { get; set; }
        public string LengthMessage { get; set; }
        public string RegEx { get; set; }
        public string RegExMessage { get; set; }
        public bool IsPassword { get; set; }
        public bool IsTextArea { get; set; }
        /// <summary>
        /// Maps the password flag to an input type, e.g. IsPassword true gives password and false
        /// gives text.
        /// </summary>
        public string InputTagType => IsPassword ? "password" : "text";
        public bool IsRawHtml { get; set; } //value should be set to call it Raw
    }
}
