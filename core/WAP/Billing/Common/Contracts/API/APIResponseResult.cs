/*
 * Adds a typed Result payload to the API response envelope.
 */
namespace SelbeLix.WAP.Billing.Common.Contracts.API
{
    public class APIResponseResult<T> : APIResponse
    {
        public T Result { get; set; }
    }
}
