/*
 * Output form that adds nothing to ServiceCatalogTransactionLogIn.
 */
using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class ServiceCatalogTransactionLogOut : ServiceCatalogTransactionLogIn
    {
    }
}
