/*
 * Plain holder implementing IMasterDetails: a type, an identifier and an expiration time, with no
 * checks.
 */
using System;
using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class MasterDetails : IMasterDetails
    {
        public string Type { get; set; }

        public string Identifier { get; set; }

        public DateTime ExpirationTime { get; set; }
    }
}
