/*
 * A CSP customer's company profile: the company name, tenant id and domain.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    public class CspCompanyProfileOut
    {
        public string CompanyName { get; set; }
        public string TenantId { get; set; }
        public string Domain { get; set; }
    }
}
