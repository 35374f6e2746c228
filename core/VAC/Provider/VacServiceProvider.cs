/*
 * Keeps the billing repository factory passed to its constructor in a read-only field; the class
 * defines no other members.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.DataContracts.VAC;
using Newtonsoft.Json;
using System.Net.Http;

namespace SelbeLix.VAC.Provider
{
    public class VacServiceProvider
    {
       private readonly ISelbeLixBillingRepositoryFactory _repositoryFactory;
       public VacServiceProvider(ISelbeLixBillingRepositoryFactory repositoryFactory)  
        {
          _repositoryFactory = repositoryFactory;
        }

    }
}
