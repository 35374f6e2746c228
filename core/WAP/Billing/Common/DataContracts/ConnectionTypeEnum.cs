/*
 * Connection kinds; AzurePack is the only member and is 0, so it is also the default.
 */
using WAPBilling.Common.DataContracts;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public enum ConnectionTypeEnum
    {
        AzurePack=0
    }
}
