/*
 * Generic base for a batch of collected items. It carries a Data collection, a LastId string that
 * subclasses override with their own storage, and an IsSuspendProcessing flag.
 */
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.Lanvitor
{
    public class SourceDataCollection<T>
    {
        public virtual string LastId { get; set; }

        public virtual ICollection<T> Data { get; set; }

        public bool IsSuspendProcessing { get; set; }
    }
}
