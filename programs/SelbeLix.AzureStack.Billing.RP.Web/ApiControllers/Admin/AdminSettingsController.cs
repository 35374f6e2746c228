/*
 * Exposes admin HTTP endpoints that read and update billing settings for a subscription and
 * location. One GET returns the full settings group from the injected provider. Each PUT binds one
 * settings section from the request body, hands it to the matching provider method and, once that
 * call completes, answers 200 with a fixed confirmation text. The controller holds no state beyond
 * the provider reference, so every request goes straight through to it. Only the email
 * notification update changes the body before passing it on.
 */
using System;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using SelbeLix.AzureStack.Billing.RP.Web.Providers;
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.AzureStack.Billing.RP.Web.ApiControllers.Admin
{
  public class AdminSettingsController : ApiController
  {
    private readonly AdminSettingsProvider adminSettingsProvider;  

    /// <summary>
    /// Every action dereferences this provider, so the caller that builds the controller must
    /// supply a non-null instance.
    /// </summary>
    internal AdminSettingsController(AdminSettingsProvider adminSettingsProvider)
    {
      this.adminSettingsProvider = adminSettingsProvider;
    }

    /// <summary>
    /// The guid constraint means a subscriptionId that is not a GUID does not match this route, so
    /// such a request never reaches the action.
    /// </summary>
    [HttpGet]
    [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/adminSettingsGroup")]
    public async Task<HttpResponseMessage> GetAdminSettingsGroupAsync(string subscriptionId, string location)
    {
      // The whole group is fetched in one call and serialized as the 200 body.
      // ConfigureAwait(false) lets the continuation run off the request context, and Request is
      // still reachable because it is read from the controller instance.
      AdminSettingsGroup adminSettingsGroup = await this.adminSettingsProvider.GetSettingsGroupsAsync().ConfigureAwait(false);
      return this.Request.CreateResponse(HttpStatusCode.OK, adminSettingsGroup);
    }

    [HttpPut]
    [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/updateProductFeaturesSettings")]
    public async Task<HttpResponseMessage> UpdateProductFeaturesSettingsAsync(string subscriptionId, string location, ProductFeaturesSettings productFeaturesSettings)
    {
      // If the provider throws, the exception propagates, the success response below is never
      // built, and Web API turns the exception into an error response instead.
      await this.adminSettingsProvider.UpdateProductFeaturesSettings(productFeaturesSettings).ConfigureAwait(false);
      return this.Request.CreateResponse(HttpStatusCode.OK, "Updated Product Features Settings");
    }

    [HttpPut]
    [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/updateInvoicePdfSettings")]
    public async Task<HttpResponseMessage> UpdateInvoiceSettingsAsync(string subscriptionId, string location, InvoicePdfSettings invoicePdfSettings)
    {
      await this.adminSettingsProvider.UpdateInvoicePdfSettings(invoicePdfSettings).ConfigureAwait(false);
      return this.Request.CreateResponse(HttpStatusCode.OK, "Updated Invoice Settings");
    }

    [HttpPut]
    [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/updateCspSettings")]
    public async Task<HttpResponseMessage> UpdateCspSettingsAsync(string subscriptionId, string location, CspSettings cspSettings)
    {
      await this.adminSettingsProvider.UpdateCspSettings(cspSettings).ConfigureAwait(false);
      return this.Request.CreateResponse(HttpStatusCode.OK, "Updated CSP Settings");
    }

    [HttpPut]
    [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/updateEmailNotificationSettings")]
    public async Task<HttpResponseMessage> UpdateEmailNotificationSettingsAsync(string subscriptionId, string location, NotificationsSettings emailNotificationSettings)
    {
      // AppSettings returns null when the key is absent, so in that case TenantPortalUrl is saved
      // as null.
      string tenantAuthenticationMetadataEndpoint = ConfigurationManager.AppSettings["BillingRp.TenantAuthenticationMetadataEndpoint"];
      // The configured value overwrites whatever the client sent. It is assigned before the save
      // so that the persisted settings carry the configured endpoint rather than the request's
      // value.
      emailNotificationSettings.TenantPortalUrl = tenantAuthenticationMetadataEndpoint;
      await this.adminSettingsProvider.UpdateEmailNotificationSettings(emailNotificationSettings).ConfigureAwait(false);
      return this.Request.CreateResponse(HttpStatusCode.OK, "Updated Email Notification Settings");
    }

    [HttpPut]
    [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/updateStripeSettings")]
    public async Task<HttpResponseMessage> UpdateStripeSettingsAsync(string subscriptionId, string location, StripeSettings stripeSettings)
    {
      // The body is passed to the provider exactly as it was bound, with nothing added or checked
      // here.
      await this.adminSettingsProvider.UpdateStripeSettings(stripeSettings).ConfigureAwait(false);
      return this.Request.CreateResponse(HttpStatusCode.OK, "Updated Stripe Settings");
    }

    [HttpPut]
    [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/updateAzureStackUsageCollectorSettings")]
    public async Task<HttpResponseMessage> UpdateAzureStackUsageCollectorSettingsAsync(string subscriptionId, string location, AzureStackUsageCollectorSettings azureStackUsageCollectorSettings)
    {
      await this.adminSettingsProvider.UpdateAzureStackUsageCollectorSettings(azureStackUsageCollectorSettings).ConfigureAwait(false);
      return this.Request.CreateResponse(HttpStatusCode.OK, "Updated Azure Stack Usage Collector Settings");
    }

    [HttpPut]
    [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/updateDomainUserSettings")]
    public async Task<HttpResponseMessage> UpdateDomainUserSettingsAsync(string subscriptionId, string location, DomainUserSettings domainUserSettings)
    {
      await this.adminSettingsProvider.UpdateDomainUserSettings(domainUserSettings).ConfigureAwait(false);
      return this.Request.CreateResponse(HttpStatusCode.OK, "Updated Domain User Settings");
    }

    [HttpPut]
    [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/updateMiscSettings")]
    public async Task<HttpResponseMessage> UpdateMiscSettingsAsync(string subscriptionId, string location, MiscSettings miscSettings)
    {
      // As with the other PUTs, the confirmation string is returned only after the provider call
      // has finished without throwing.
      await this.adminSettingsProvider.UpdateMiscSettings(miscSettings).ConfigureAwait(false);
      return this.Request.CreateResponse(HttpStatusCode.OK, "Updated Misc Settings");
    }
  }
}
