/*
 * Pairs a required flag with validation messages. Both constructors create a Messages object, and
 * the second passes the required, range and length texts to it.
 */
namespace SelbeLix.WAP.Common
{
    public class ValidationInfo
    {
        private bool required;
        private Messages messages;

        public ValidationInfo()
        {
            this.Messages = new Messages();
        }

        public ValidationInfo(bool isRequired, string required = null, string range = null, string length = null)
        {
            this.Required = isRequired;
            this.Messages = new Messages(required, range, length);
        }

        public bool Required
        {
            get { return required; }
            set { required = value; }
        }

        public Messages Messages
        {
            get { return messages; }
            set { messages = value; }
        }
    }
}
