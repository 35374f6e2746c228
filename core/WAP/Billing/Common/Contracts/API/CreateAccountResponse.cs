/*
 * Account-creation response with an untyped result, plus a shape holding a subscription id and
 * next due date as text.
 */
namespace SelbeLix.WAP.Billing.Common.Contracts.API
{
    public class CreateAccountResponse : APIResponseResult<object>
    {
    }

    public class WHMCSCreateAccountResult
    {
        public string SubscriptionId { get; set; }

        public string NextDueDate { get; set; }
    }
}
