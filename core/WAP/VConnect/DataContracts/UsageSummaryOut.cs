/*
 * Summarizes usage for one service: whether retrieval succeeded, an error message otherwise, and
 * the usage entries, which start as an empty list.
 */
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    public class UsageSummaryOut
    {
        public string ServiceName { get; set; }
        public string ServiceDisplayName { get; set; }
        public bool RetrievedSuccessfully { get; set; }
        public string ErrorMessage { get; set; }
        public List<UsageOut> Usages { get; set; }
        public UsageSummaryOut()
        {
            Usages = new List<UsageOut>();
        }
    }
}
