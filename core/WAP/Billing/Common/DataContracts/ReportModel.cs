/*
 * Report row types. ReportBase carries the admin e-mail, subscription and units that every report
 * shares.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class ReportBase
    {
        public string AccountAdminEmailId 
        {
            get;
            set;
        }

        public string SubscriptionId
        {
            get;
            set;
        }

        /// <summary>
        /// Double, not decimal, so unit counts here are floating-point.
        /// </summary>
        public double Units
        {
            get;
            set;
        }

        public string UnitDisplayName
        {
            get;
            set;
        }
    }

    /// <summary>
    /// The three derived reports each add their own grouping fields: service type and provider,
    /// network ID, or subscription and VM names.
    /// </summary>
    public class ResourceTypeReport : ReportBase
    {
        public string ServiceType 
        {
            get;
            set;
        }
        public string ProviderName 
        {
            get;
            set;
        }
    }

    public class NicUsageReport : ReportBase
    {
        public string NetworkId
        {
            get;
            set;
        }
    }

    public class DiskUsageReport : ReportBase
    {
        public string SubscriptionName
        {
            get;
            set;
        }

        public string VMName
        {
            get;
            set;
        }
    }
}
