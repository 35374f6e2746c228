/*
 * Pairs a product SKU with its service plans. The plan list starts empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    public class CspLicenseOut
    {
        public ProductSkuOut ProductSku { get; set; }
        public List<CspServicePlanOut> ServicePlans { get; set; } = new List<CspServicePlanOut>();
    }
}
