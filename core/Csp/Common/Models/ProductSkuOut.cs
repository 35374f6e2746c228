/*
 * Plain settable record for a product SKU: id, name, SKU part number and target type.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    public class ProductSkuOut
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string SkuPartNumber { get; set; }
        public string TargetType { get; set; }
    }
}
