/*
 * Plain settable record for a service plan: id, display and service names, capability status and
 * target type, all as strings.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    public class CspServicePlanOut
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string ServiceName { get; set; }
        public string CapabilityStatus { get; set; }
        public string TargetType { get; set; }
    }
}
