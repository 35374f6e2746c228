/*
 * Holds whether a value is required, plus its validation messages.
 */
namespace SelbeLix.Operations.Common
{
    public class ValidationInfo
    {
        public ValidationInfo() { }

        /// <summary>
        /// A call with no arguments binds to the parameterless constructor, which leaves Messages
        /// null, but this one always creates Messages, even when every text is null.
        /// </summary>
        public ValidationInfo(bool isRequired = false, string required = null, string range = null, string length = null)
        {
            Required = isRequired;
            this.Messages = new Messages(required, range, length);
        }

        public bool Required
        {
            get;
            set;
        }

        public Messages Messages
        {
            get;
            set;
        }
    }
}
