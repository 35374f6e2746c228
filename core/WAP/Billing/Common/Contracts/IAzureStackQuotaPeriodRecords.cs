namespace SelbeLix.WAP.Billing.Common.Contracts
{
    /// <summary>
    /// Quota records as collected each hour and rolled up per day and per month.
    /// </summary>
    public interface IAzureStackQuotaHourlyRecord : IAzureStackQuotaRecord
    {
    }

    public interface IAzureStackQuotaDailyRecord : IAzureStackQuotaRecord
    {
    }

    public interface IAzureStackQuotaMonthlyRecord : IAzureStackQuotaRecord
    {
    }
}
