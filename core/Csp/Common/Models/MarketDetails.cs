using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    /// <summary>
    /// The Partner Center market the partner sells in.
    /// </summary>
    public class MarketDetails
    {
        public string Country { get; set; }
        public string Language { get; set; }
        public string Culture { get; set; }
    }
}
