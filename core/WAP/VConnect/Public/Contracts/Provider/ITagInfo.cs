namespace SelbeLix.WAP.VConnect.Public.Contracts.Provider
{
    using System;

    /// <summary>
    /// Defines a simple virtual machine tag information contract.
    /// </summary>
    public interface ITagInfo
    {
        /// <summary>
        /// A name and value tag owned by a subscription.
        /// </summary>
        long Id { get; set; }

        string SubscriptionId { get; set; }

        string TagName { get; set; }

        string TagValue { get; set; }

        /// <summary>
        /// Null when the time was not recorded.
        /// </summary>
        DateTime? CreatedTime { get; set; }
    }
}
