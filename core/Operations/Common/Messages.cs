namespace SelbeLix.Operations.Common
{
    /// <summary>
    /// Class that provides generic messages for the UI to
    /// read from.
    /// </summary>
    public class Messages
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Messages"/> class.
        /// </summary>
        public Messages()
        { 
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Messages"/> class.
        /// </summary>
        /// <param name="required">The required.</param>
        /// <param name="range">The range.</param>
        /// <param name="length">The length.</param>
        public Messages(string required = null, string range = null, string length = null)
        {
            // Any message left null means that check has no text to show.
            Required = required;
            Range = range;
            Length = length;
        }

        /// <summary>
        /// Gets or sets the required message.
        /// </summary>
        public string Required { get; set; }
  
        /// <summary>
        /// Gets or sets the range message.
        /// </summary>
        public string Range { get; set; }

        /// <summary>
        /// Gets or sets the length message.
        /// </summary>
        public string Length { get; set; }
    }
}
