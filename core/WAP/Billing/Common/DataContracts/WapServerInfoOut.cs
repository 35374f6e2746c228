/*
 * Connection details for a WAP server. IsIntegratedSecurity is held as a string, not a bool.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class WapServerInfoOut : IWapServerInfoOut
    {
        public string WapServer { get; set; }

        public string WapServerUserName { get; set; }

        public string WapServerPassword { get; set; }

        public string IsIntegratedSecurity { get; set; }
    }
}
