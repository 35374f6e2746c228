namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    /// <summary>
    /// A data contract for Record Count Details.
    /// </summary>
    public class RecordCountDetails
    {
        /// <summary>
        /// Record Type.
        /// </summary>
        public string RecordType { get; set; }

        /// <summary>
        /// Count.
        /// </summary>
        public int Count { get; set; }
    }
}
