/*
 * Plain settable record for a product's id, name and unit.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    public class CspProductIn
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Unit { get; set; }
    }
}
