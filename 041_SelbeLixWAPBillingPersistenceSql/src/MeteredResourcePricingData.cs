using System;
using Microsoft.WindowsAzure.Management.Models;

using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    [Serializable]
    public partial class MeteredResourcePricingData : IMeteredResourcePricingData
    {

    }
}
