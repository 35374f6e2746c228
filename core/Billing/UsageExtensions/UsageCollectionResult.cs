/*
 * Result a collector returns: a success flag, processed and errored IDs, log and error messages,
 * collected records, a seconds delay and JSON details. No list is initialized here, so any may be
 * null.
 */
using SelbeLix.Billing.Contracts;
using System.Collections.Generic;

namespace SelbeLix.Billing.UsageExtensions
{
    public class UsageCollectionResult
    {
        public bool IsSuccess { get; set; }
        public List<string> ProcessedIds { get; set; }
        public List<string> ErroredIds { get; set; }

        public List<string> LogMessages { get; set; }
        public List<string> ErrorMessages { get; set; }
        public UsageRecordList Records { get; set; }

        public int CallAfterSeconds { get; set; }


        public string AdditionalDetailsJson { get; set; }

    }
}
