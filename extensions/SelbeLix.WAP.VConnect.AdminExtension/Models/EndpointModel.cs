/*
 * Maps one address and one username and password pair onto the four resource provider endpoints,
 * and reads a registered endpoint back into that flat form. Each To method builds a new endpoint
 * object with Basic authentication and the same credentials. Changing a property therefore affects
 * only endpoints built afterwards. FromResourceProviderEndpoint uses TrimAdminSuffix to remove the
 * "/admin" that the admin builder appends, so the next build does not add it twice.
 */
using Microsoft.WindowsAzure.Server.AdminManagement;

namespace SelbeLix.WAP.VConnect.AdminExtension.Models
{
    public class EndpointModel
    {
        public string EndpointAddress { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Only FromResourceProviderEndpoint sets this to true. A model created any other way keeps
        /// the default false.
        /// </summary>
        public bool IsResourceProviderRegistered { get; set; }

        public AdminEndpoint ToAdminEndpoint()
        {
            // The admin and notification endpoints append "/admin", while the tenant and usage
            // endpoints use the bare address. A trailing slash in the address would give
            // "//admin".
            var endpoint = new AdminEndpoint(EndpointAddress + "/admin")
            {
                AuthenticationMode = AuthenticationMode.Basic,
                AuthenticationUsername = this.Username,
                AuthenticationPassword = this.Password
            };

            return endpoint;
        }

        public NotificationEndpoint ToNotificationEndpoint()
        {
            var endpoint = new NotificationEndpoint(EndpointAddress + "/admin")
            {
                AuthenticationMode = AuthenticationMode.Basic,
                AuthenticationUsername = this.Username,
                AuthenticationPassword = this.Password
            };

            return endpoint;
        }

        public TenantEndpoint ToTenantEndpoint()
        {
            // The doubled braces stay literal, so the result is
            // "{subid}/services/selbelix-vconnect/{*path}". Tenant calls under the service name
            // are then rewritten to "subscriptions/{subid}/{*path}".
            string sourceTemplate = string.Format("{{subid}}/services/{0}/{{*path}}", "selbelix-vconnect");
            var endpoint = new TenantEndpoint(this.EndpointAddress)
            {
                AuthenticationMode = AuthenticationMode.Basic,
                AuthenticationUsername = this.Username,
                AuthenticationPassword = this.Password,

                SourceUriTemplate = sourceTemplate,
                TargetUriTemplate = "subscriptions/{subid}/{*path}"
            };

            return endpoint;
        }

        public UsageEndpoint ToUsageEndpoint()
        {
            var endpoint = new UsageEndpoint(this.EndpointAddress)
            {
                AuthenticationMode = AuthenticationMode.Basic,
                AuthenticationUsername = this.Username,
                AuthenticationPassword = this.Password
            };

            return endpoint;
        }

        public static EndpointModel FromResourceProviderEndpoint(ResourceProviderEndpoint resourceProviderEndpoint)
        {
            // Reads the forwarding address from the admin endpoint, which includes "/admin", and
            // marks the model as registered.
            return new EndpointModel
            {
                EndpointAddress = TrimAdminSuffix(resourceProviderEndpoint.ForwardingAddress.AbsoluteUri),
                Username = resourceProviderEndpoint.AuthenticationUsername,
                Password = resourceProviderEndpoint.AuthenticationPassword,
                IsResourceProviderRegistered = true
            };
        }

        private static string TrimAdminSuffix(string address)
        {
            var trimmed = address.TrimEnd('/');
            // The match ignores case, so "/ADMIN" is removed too, unlike the case-sensitive
            // Replace calls on addresses in ResourceProviderHelper.
            if (trimmed.EndsWith("/admin", System.StringComparison.OrdinalIgnoreCase))
            {
                trimmed = trimmed.Substring(0, trimmed.Length - "/admin".Length).TrimEnd('/');
            }

            return trimmed;
        }
    }
}
