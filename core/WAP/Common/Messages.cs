/*
 * Holds three message texts; the second constructor requires Required and leaves Range and Length
 * null unless they are given.
 */
using System;
using System.Web;

namespace SelbeLix.WAP.Common
{
    public class Messages
    {
        public Messages()
        {}

        public Messages(string required, string range = null, string length = null)
        {
            this.Required = required;
            this.Range = range;
            this.Length = length;
        }

        public string Required { get; set; }
        public string Range { get; set; }
        public string Length { get; set; }
    }
}
