using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SelbeLix.Infra.Operations.Common.OperationContracts
{
    /// <summary>
    /// One executable step built by a provider.
    /// </summary>
    public interface IOperation
    {
        JsonParameters InputParameters { get; set; }

        OperationResult Execute();

        OperationResult GetAsyncResult(string asyncState);
    }

    /// <summary>
    /// Base for operations: keeps the input parameters and fills the operation's properties from them.
    /// </summary>
    public abstract class AbstractOperation : IOperation
    {
        public JsonParameters InputParameters { get; set; }

        protected AbstractOperation(JsonParameters inputParameters)
        {
            InputParameters = inputParameters;
            if (InputParameters != null)
            {
                Helpers.DataMapper.FillProperties(this, InputParameters);
            }
        }

        public abstract OperationResult Execute();

        /// <summary>
        /// Only operations that answer CompletedAsync are polled; the others have nothing to poll.
        /// </summary>
        public virtual OperationResult GetAsyncResult(string asyncState)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Replaces each @Name@ in the text with the value of that parameter, ignoring case.
        /// </summary>
        protected static string ProcessTextForParameters(string text, JsonParameters parameters)
        {
            if (string.IsNullOrEmpty(text) || parameters == null)
            {
                return text;
            }

            foreach (KeyValuePair<string, string> kvp in parameters)
            {
                text = Regex.Replace(text, Regex.Escape("@" + kvp.Key + "@"), (kvp.Value ?? string.Empty).Replace("$", "$$"), RegexOptions.IgnoreCase);
            }

            return text;
        }

        /// <summary>
        /// The folder an operation works in unless it is given one: the application folder.
        /// </summary>
        protected virtual string GetCurrentDirectory()
        {
            return System.AppDomain.CurrentDomain.BaseDirectory;
        }

        protected string ProcessParameters(string text)
        {
            return ProcessTextForParameters(text, InputParameters);
        }
    }
}
