/*
 * A product SKU with its service plans, its unit counts and a capability status string. The counts
 * are total, active, available, consumed, suspended and warning units, and each is stored as given
 * rather than derived from the others.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    public class CspLicenseSkuOut
    {
        public ProductSkuOut ProductSku { get; set; }
        public List<CspServicePlanOut> ServicePlans { get; set; } = new List<CspServicePlanOut>();
        public int ActiveUnits { get; set; }
        public int AvailableUnits { get; set; }
        public string CapabilityStatus { get; set; }
        public int ConsumedUnits { get; set; }
        public int SuspendedUnits { get; set; }
        public int TotalUnits { get; set; }
        public int WarningUnits { get; set; }
    }
}
