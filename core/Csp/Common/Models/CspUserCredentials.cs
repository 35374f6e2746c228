/*
 * Plain settable pair of user name and password strings.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    public class CspUserCredentials
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
