/*
 * Input naming, by its id, the product SKU to assign as a license.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    public class CspLicenseAssignmentIn
    {
        public string SkuId { get; set; }
    }
}
