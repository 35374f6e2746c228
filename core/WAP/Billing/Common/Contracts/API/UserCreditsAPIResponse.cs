/*
 * API response for user credits whose result is typed only as object.
 */
namespace SelbeLix.WAP.Billing.Common.Contracts.API
{
    public class UserCreditsAPIResponse : APIResponseResult<object>
    {
    }
}
