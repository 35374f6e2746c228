/*
 * Input describing an HTTP link as a URI, a method and header name/value pairs. The header list
 * starts empty.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    public class CspLinkIn
    {
        public string Uri { get; set; }
        public string Method { get; set; }
        public List<KeyValuePair<string, string>> Headers { get; set; } = new List<KeyValuePair<string, string>>();
    }
}
