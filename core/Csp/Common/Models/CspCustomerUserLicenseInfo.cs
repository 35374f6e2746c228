/*
 * For one user in a customer tenant, holds three separate SKU sequences: assigned licenses, all
 * licenses and available licenses. Each sequence may be null.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    public class CspCustomerUserLicenseInfo
    {
        public string SubscriptionId { get; set; }
        public string CustomerTenantId { get; set; }
        public string UserId { get; set; }
        public IEnumerable<ProductSkuOut> AssignedLicenses { get; set; }
        public IEnumerable<ProductSkuOut> Licenses { get; set; }
        public IEnumerable<ProductSkuOut> AvailableLicenses { get; set; }
    }
}
