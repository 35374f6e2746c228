/*
 * Declares a grant type enum whose members carry Description strings, where refresh_token is an
 * alias of RefreshToken (200), and a status enum with two states.
 */
using System.ComponentModel;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public enum GrantTypeEnum
    {
        None,
        [Description("authorization_code")]
        AuthCode = 100,
        [Description("refresh_token")]
        RefreshToken = 200,
        refresh_token = RefreshToken
    }
    public enum CspSubscriptionStatusEnum
    {
        Active = 0,
        Suspended = 10,
    }
}
