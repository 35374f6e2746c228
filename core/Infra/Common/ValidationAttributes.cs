/*
 * Holds validation settings: a required flag plus a Messages object with optional texts for the
 * required, range and length checks.
 */
using System;

namespace SelbeLix.Infra.Common
{
    public class ValidationInfo
    {
        public bool Required { get; set; }
        public Messages Messages { get; set; }

        /// <summary>
        /// A call with no arguments binds here rather than to the all-default overload, so Messages
        /// stays null.
        /// </summary>
        public ValidationInfo() { }

        public ValidationInfo(
            bool isRequired = false,
            string required = null,
            string range = null,
            string length = null)
        {
            Required = isRequired;
            // Messages is always created by this constructor, even when all three texts are null.
            this.Messages = new Messages(required, range, length);
        }
    }

    public class Messages
    {
        public string Required { get; set; }
        public string Range { get; set; }
        public string Length { get; set; }

        public Messages() { }

        public Messages(
            string required = null,
            string range = null,
            string length = null)
        {
            Required = required;
            Range = range;
            Length = length;
        }
    }
}
