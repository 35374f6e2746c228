/*
 * List of usage records that serialises as a UsageRecords element, with one UsageRecord element
 * per item in the given XML namespace; ExtensionData keeps unknown elements so they survive a read
 * and write.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelbeLix.WAP.VConnect.DataContracts;

namespace SelbeLix.WAP.VConnect.Api.DataContracts
{
    [CollectionDataContract(Name = "UsageRecords", ItemName = "UsageRecord", Namespace = "http://schemas.microsoft.com/windowsazure")]
    public class UsageRecordList : List<UsageRecord>, IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
    }
}
