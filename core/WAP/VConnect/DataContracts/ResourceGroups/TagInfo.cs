using System;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.DataContracts.ResourceGroups
{
    /// <summary>
    /// A subscription's name and value tag as returned with its resource group.
    /// </summary>
    public class TagInfo : ITagInfo
    {
        public long Id { get; set; }
        public string SubscriptionId { get; set; }
        public string TagName { get; set; }
        public string TagValue { get; set; }
        public DateTime? CreatedTime { get; set; }
    }
}
