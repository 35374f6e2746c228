/*
 * Forms auth type plus WAP server address and credentials; integrated security is held as a
 * string, not a bool.
 */
using System;
using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public enum AuthTypeEnum
    {
        Forms
    }
    public interface IWapServerInfoOut
    {
        String WapServer { get; set; }
        String WapServerUserName { get; set; }
        String WapServerPassword { get; set; }
        String IsIntegratedSecurity { get; set; }
    }
}
