/*
 * Holds the resource provider's endpoint address and basic-auth credentials, and converts them
 * into the endpoint objects of a resource provider registration. The admin and notification
 * endpoints get "/admin" appended to the base address, while the tenant and usage endpoints use
 * the base address itself, so EndpointAddress is expected without that suffix.
 * FromResourceProviderEndpoint goes the other way, reading the address and credentials back from a
 * registration's admin endpoint.
 */
using SelbeLix.WAP.Billing.ApiClient;
using SelbeLix.WAP.Billing.Common.Exceptions;
using SelbeLix.WAP.Billing.Common.Settings;
using Microsoft.WindowsAzure.Server.AdminManagement;
using System;
using System.Globalization;

// ReSharper disable once CheckNamespace
namespace SelbeLix.WAP.Billing.AdminExtension.Models
{
    public class BillingRPEndpointModel
    {
        private const string SettingCategory = "RP";

        [AppSettingKey(Category = SettingCategory, Label = "Endpoint URL")]
        public string EndpointAddress { get; set; }

        [AppSettingKey(Category = SettingCategory, Label = "Username")]
        public string Username { get; set; }

        [AppSettingKey(Category = SettingCategory, Label = "Password", IsSensitiveData = true)]
        public string Password { get; set; }

        public bool IsRPRegistered { get; set; }

        [AppSettingKey(Category = SettingCategory, Label = "Force update the registration?")]
        public bool IsForceUpdate { get; set; }


        #region admin and portal api endpoints
        public AdminEndpoint ToAdminEndpoint()
        {
            return new AdminEndpoint(EndpointAddress + "/admin")
            {
                AuthenticationMode = AuthenticationMode.Basic,
                AuthenticationUsername = Username,
                AuthenticationPassword = Password,
            };
        }
        public NotificationEndpoint ToNotificationEndpoint()
        {
            return new NotificationEndpoint(EndpointAddress + "/admin")
            {
                AuthenticationMode = AuthenticationMode.Basic,
                AuthenticationUsername = Username,
                AuthenticationPassword = Password,
            };
        }
        public TenantEndpoint ToTenantEndpoint()
        {
            // Doubled braces escape to literal ones, so with service name N the template becomes
            // "{subid}/services/N/{*path}", paired below with the target template
            // "subscriptions/{subid}/{*path}".
            const string TenantTemplateFormat = "{{subid}}/services/{0}/{{*path}}";
            string tenantPathTemplate = String.Format(
                CultureInfo.InvariantCulture, TenantTemplateFormat, SelbeLixBillingAdminClient.RegisteredServiceName);

            return new TenantEndpoint(EndpointAddress)
            {
                AuthenticationMode = AuthenticationMode.Basic,
                AuthenticationUsername = Username,
                AuthenticationPassword = Password,
                SourceUriTemplate = tenantPathTemplate,
                TargetUriTemplate = "subscriptions/{subid}/{*path}",
            };
        }
        public UsageEndpoint ToUsageEndpoint()
        {
            return new UsageEndpoint(EndpointAddress)
            {
                AuthenticationMode = AuthenticationMode.Basic,
                AuthenticationUsername = Username,
                AuthenticationPassword = Password,
            };
        }

        /// <summary>
        /// The admin endpoint's address carries the "/admin" suffix that ToAdminEndpoint appended,
        /// which is why CreateOrUpdateRP strips it before the endpoints are rebuilt from this
        /// model.
        /// </summary>
        public static BillingRPEndpointModel FromResourceProviderEndpoint(ResourceProvider resourceProvider)
        {
            var adminEndpoint = resourceProvider.AdminEndpoint;

            return new BillingRPEndpointModel
            {
                EndpointAddress = adminEndpoint.ForwardingAddress.AbsoluteUri,
                Username = adminEndpoint.AuthenticationUsername,
                Password = adminEndpoint.AuthenticationPassword
            };
        }
        #endregion
    }
}
