using System;
using SelbeLix.Csp.Persistence.Sql;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.Payment.Persistence.Sql;
using SelbeLix.Infra.Operations.Persistence.Sql;
using SelbeLix.WAP.Billing.Common.Contracts.Repository;
using SelbeLix.WAP.Common.DataContracts;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Data
{
    #region AzurePricingService

    [Serializable]
    public partial class BillingTenantProfileData : ITenantProfileData
    {
        #region Public APIs

        #endregion 
    }
    #endregion AzurePricingService
}
