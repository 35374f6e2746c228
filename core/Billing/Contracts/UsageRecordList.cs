using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelbeLix.Billing.Contracts
{
    /// <summary>
    /// A batch of usage records, in the XML form the usage APIs exchange (root "UsageRecords",
    /// items "UsageRecord"); ExtensionData keeps unknown elements across a read and a write.
    /// </summary>
    [CollectionDataContract(Name = "UsageRecords", ItemName = "UsageRecord", Namespace = "http://schemas.microsoft.com/windowsazure")]
    public class UsageRecordList : List<UsageRecord>, IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
    }
}
