/*
 * A CSP customer's billing profile: company, contact name and email, language and culture, and a
 * nested default address that may be null.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    public class CspBillingProfileOut
    {
        public string CompanyName { get; set; }
        public CspAddressOut DefaultAddress { get; set; }
        public string Language { get; set; }
        public string Culture { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
