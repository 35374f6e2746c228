/*
 * Pairs a sign-in request holding device, user name, password, connection type and auth type with
 * a reply holding an auth token and API endpoint.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class TenantPublicAPIAuthInput
    {
        public string DeviceId { get; set; }
        public string UserName { get; set; }

        public string Password { get; set; }

        public ConnectionTypeEnum ConnectionType { get; set; }

        public AuthTypeEnum AuthType { get; set; }

        /// <summary>
        /// Callers that set nothing else get the AzurePack connection and Forms auth.
        /// </summary>
        public TenantPublicAPIAuthInput()
        {
            ConnectionType = ConnectionTypeEnum.AzurePack;
            AuthType = AuthTypeEnum.Forms;
        }
    }

    public class TenantPublicAPIAuthOutput
    {
        public string AuthToken { get; set; }

        public string TenantAPIEndpoint { get; set; }

    }
}
