/*
 * Reports whether one named parameter passed validation, with an optional message.
 */
namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class ParameterValidationOut
    {
        public string ParameterName { get; set; }
        public bool IsValid { get; set; }
        public string Message { get; set; }

        public ParameterValidationOut()
        {
        }

        /// <summary>
        /// Defaults to invalid: new ParameterValidationOut("Name") gives IsValid false and a null
        /// Message.
        /// </summary>
        public ParameterValidationOut(string parameterName, bool isValid = false, string message = null)
        {
            IsValid = isValid;
            Message = message;
            ParameterName = parameterName;
        }
    }
}
