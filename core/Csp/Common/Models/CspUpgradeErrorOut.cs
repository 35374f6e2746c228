/*
 * Plain settable record of one upgrade error: a code, a description and extra detail text.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    public class CspUpgradeErrorOut
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public string AdditionalDetails { get; set; }
    }
}
