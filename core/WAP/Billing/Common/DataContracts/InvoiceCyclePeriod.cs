/*
 * Holds the start and end dates of one invoice cycle; nothing checks their order.
 */
using SelbeLix.WAP.Billing.Common.Contracts;
using System;
using System.Data.SqlTypes;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class InvoiceCyclePeriod
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
