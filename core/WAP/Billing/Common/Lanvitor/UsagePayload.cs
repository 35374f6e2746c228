/*
 * Models a page of usage aggregates as a list plus a nextLink string; the lowercase property names
 * serialize under exactly those keys by default.
 */
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.Lanvitor
{
    public class UsageAggregate
    {
        public string id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public Properties properties { get; set; }
    }

    public class UsagePayload
    {
        public List<UsageAggregate> value { get; set; }
        public string nextLink { get; set; }
    }
}
