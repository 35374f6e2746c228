/*
 * Groups popular resource or service statistics under a cycle label. The list starts empty so that
 * callers can add to it without a null check.
 */
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class PopularResourceOrServicseDataOut
    {
        public PopularResourceOrServicseDataOut()
        {
            PopularResourceOrServiceStatistics = new List<PopularResourceOrServiceStatistics>();
        }

        public string Cycle { get; set; }
        public List<PopularResourceOrServiceStatistics> PopularResourceOrServiceStatistics { get; set; }
    }
}
