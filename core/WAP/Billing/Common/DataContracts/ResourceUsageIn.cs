/*
 * One usage reading: a display name, a current value against a limit, a unit label, and a group id
 * and name.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class ResourceUsageIn
    {
        public string DisplayName { get; set; }
        public long CurrentValue { get; set; }
        public long Limit { get; set; }
        public string UnitDisplayName { get; set; }
        public string GroupId { get; set; }
        public string GroupDisplayName { get; set; }
    }
}
