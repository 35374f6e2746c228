/*
 * One returned order line, reduced to its number, friendly name and quantity.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    public class CspOrderLineItemOut
    {
        public int LineItemNumber { get; set; }
        public string FriendlyName { get; set; }
        public int Quantity { get; set; }
    }
}
