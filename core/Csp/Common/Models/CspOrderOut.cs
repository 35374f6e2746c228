/*
 * Returned order record; LineItems starts empty, and CreationDate is nullable, so a missing date
 * stays null rather than DateTime.MinValue.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    public class CspOrderOut
    {
        public string Id { get; set; }
        public string ReferenceCustomerId { get; set; }
        public List<CspOrderLineItemOut> LineItems { get; set; } = new List<CspOrderLineItemOut>();
        public DateTime? CreationDate { get; set; }
    }
}
