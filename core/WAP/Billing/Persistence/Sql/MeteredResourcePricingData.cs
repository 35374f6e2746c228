using System;
using Microsoft.WindowsAzure.Management.Models;

using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    public partial class MeteredResourcePricingData : IMeteredResourcePricingData
    {

    }
}
