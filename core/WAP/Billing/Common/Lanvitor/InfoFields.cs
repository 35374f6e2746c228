/*
 * Five free-form string fields describing a metered region, service, project, service type and
 * extra service info.
 */
namespace SelbeLix.WAP.Billing.Common.Lanvitor
{
    public class InfoFields
    {
        public string meteredRegion { get; set; }

        public string meteredService { get; set; }

        public string project { get; set; }

        public string meteredServiceType { get; set; }

        public string serviceInfo1 { get; set; }
    }
}
