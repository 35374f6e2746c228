using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    /// <summary>
    /// SKUs to assign to and remove from a customer user.
    /// </summary>
    public class CspLicenseIn
    {
        public List<CspLicenseAssignmentIn> LicensesToAssign { get; set; } = new List<CspLicenseAssignmentIn>();
        public List<string> LicensesToRemove { get; set; } = new List<string>();
    }
}
