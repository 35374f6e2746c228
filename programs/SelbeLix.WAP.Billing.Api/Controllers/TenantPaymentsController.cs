/*
 * Exposes Web API endpoints through which a tenant sets up a stored payment profile and pays
 * billing invoices. Every action opens a repository from RepoFactory, loads the tenant or invoice,
 * and hands the gateway work to the payment, payment profile or invoice service built once in the
 * constructor. Profile setup is a two-step exchange: the GET action returns a wizard form whose
 * post URL comes from the form definition, and the POST action creates or updates the profile. A
 * successful profile save then moves the tenant's signup state forward. Invoice actions clear
 * cached invoice lists so that both tenant and admin views show the new status.
 */
namespace SelbeLix.WAP.Billing.Api.Controllers {
    using SelbeLix.Billing.AppSettings.Model;
    using SelbeLix.Billing.WAP.Services;
    using SelbeLix.Billing.WAP.Settings;
    using SelbeLix.Payment.Contracts.Definitions;
    using SelbeLix.Payment.Persistence.Sql;
    using SelbeLix.Payment.Services;
    using SelbeLix.WAP.Billing.Api.Models;
    using SelbeLix.WAP.Billing.Common;
    using SelbeLix.WAP.Billing.Common.DataContracts;
    using SelbeLix.WAP.Billing.Common.DataContracts.DynamicUI;
    using SelbeLix.WAP.Billing.Common.Settings;
    using SelbeLix.WAP.Billing.Persistence.Sql;
    using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
    using SelbeLix.WAP.Common;
    using Newtonsoft.Json;
    using System;
    using System.Linq;
    using System.Web.Http;

    /// <summary>
    /// Manages the database records of Customer Profiles. 
    /// </summary>
    public class TenantPaymentsController : BillingCommonApiController {

        #region Constructor & Intialization

        /// <summary>
        /// Gateway connection name used for profile setup and for the GetTenantPaymentDefinition
        /// and PostPayment helper calls; connections are matched on exact, case-sensitive equality
        /// with this value.
        /// </summary>
        private const string CyberSourcePaymentGateway = "CyberSource";
        private TenantPaymentProfileService _paymentProfileService;
        private TenantPaymentService _paymentService;
        private InvoiceService _invoiceService;

        /// <summary>
        /// The three services are created once per controller instance and shared by all actions on
        /// it.
        /// </summary>
        public TenantPaymentsController() {
            this.Init();
        }

        private void Init() {
            // Makes a repeated call do nothing once the profile service exists; in the constructor
            // the field is always still null.
            if (this._paymentProfileService != null)
                return;

            try {
                _paymentProfileService = new TenantPaymentProfileService(this.RepoFactory);
                _paymentService = new TenantPaymentService(this.RepoFactory, this.RepoFactory);
                _invoiceService = new InvoiceService(RepoFactory);
            } catch (Exception dbError) {
                // The error is only logged and not rethrown, so any service not yet assigned stays
                // null and an action that uses it fails later rather than here.
                Log.WriteError(this.GetType().Name, "DB Initialization error: {0}", dbError.ToString());
            }
        }

        #endregion Constructor & Intialization

        /// <summary>
        /// GET Supported payment gateways
        /// </summary>
        [HttpGet]
        [WebAPI.OutputCache.CacheOutput(ServerTimeSpan = 100)]
        public FieldDefinition GetSupportedGateways(string userId) {
            // The userId argument is not used, so every caller gets the same list, and the output
            // cache serves it for 100 seconds.
            return _paymentProfileService.GetSupportedPaymentProfileTypes();
        }

        /// <summary>
        /// GET Create Payment Profile Definition
        /// </summary>
        [HttpGet]
        public TenantPaymentProfileCreateDefn GetPaymentProfileCreateDefinition(string userId, string ipAddress) {
            using (var repo = this.RepoFactory.Create()) {
                // 1. Get the Tenant's Profile to act as our starting customer profile
                var basicProfile = repo.GetTenantProfileByUserId(userId);
                // A basic profile is a precondition; without one no customer data exists to
                // prefill the payment form.
                if (basicProfile == null)
                    throw new SelbeLixOpError("You are yet to create your Basic Profile. Please set it up first.");

                // 2. Get the connections.
                var paymentRepo = (IPaymentRepository)repo;
                var cybersourceGateway = CyberSourcePaymentGateway;
                // Only the first connection whose name equals the gateway constant is used; other
                // connections are ignored.
                var connection = paymentRepo.GetPaymentGatewayConnections().FirstOrDefault(x => x.Name == cybersourceGateway);
                if (connection == null)
                    throw new SelbeLixOpError("No Payment Gateway Connections have been defined. Please contact Administrator.");

                // 3. Starting values
                var customerProfile = PaymentsControllerHelper.MapToCustomerProfile(basicProfile);
                var currencyCode = basicProfile.CurrencyCode;

                // Whether a payment profile already exists decides below if the tenant gets a
                // create form or an update form for that profile id.
                var profile = paymentRepo.GetTenantPaymentProfileByBasicProfileId(basicProfile.Id);

                // 4. Build the form
                FormDefinition formDef;
                if (profile == null)
                    formDef = _paymentProfileService.GetTenantPaymentProfileCreateDefinition(customerProfile, connection.Name, connection.Id, currencyCode, ipAddress);
                else
                    formDef = _paymentProfileService.GetTenantPaymentProfileUpdateDefinition(customerProfile, connection.Name, connection.Id, profile.Id, currencyCode, ipAddress);

                // 5. Convert to Wizard and then send JSViews template.
                var wizard = formDef.ConvertToGenericWizard();
                // The same post URL goes both into the rendered step and into the returned
                // definition, so the client posts to the endpoint the form definition names.
                var postUrl = formDef.GetEndPointUrl();

                JSViewsFormStepModel stepView = new JSViewsFormStepModel("createPaymentProfileForm", "Create Payment Profile", "create-payment-profile-step", wizard) {
                    StepIndex = 0, PostUrl = postUrl
                };

                // The rendered HTML becomes the step's template, so the client receives markup and
                // wizard data in one payload.
                var htmlTemplate = DynamicUIHelper.RenderViewToString("fake",
                    @"~/Views/JSViews/_FormStepTemplate.cshtml", stepView);

                // Single throws unless the wizard has exactly one step, so a form definition that
                // converts into several steps makes this action fail.
                var step = wizard.Steps.Single();
                step.Header = "Create Payment Profile";
                step.SubHeader = "";
                step.HtmlTemplate = htmlTemplate;

                // The wizard is serialized only after the header, sub-header and template are set
                // on its step, so the JSON carries them.
                return new TenantPaymentProfileCreateDefn {
                    PostUrl = postUrl,
                    WizardJson = JsonConvert.SerializeObject(wizard)
                };
            }
        }

        /// <summary>
        /// POST Create the Tenant's Payment Profile
        /// </summary>
        [HttpPost]
        [WebAPI.OutputCache.InvalidateCacheOutput("GetTenantBasicProfiles", typeof(AdminUserProfileController))]
        [WebAPI.OutputCache.InvalidateCacheOutput("GetTenantFullProfiles", typeof(AdminUserProfileController))]
        [WebAPI.OutputCache.InvalidateCacheOutput("GetTenantProfileByUserId", typeof(TenantUserProfileController))]
        public PaymentServiceResultOut OnCreateTenantPaymentProfile(TenantPaymentProfileCreatePostBack input) {
            // Both values are declared outside the using block so they stay available after the
            // repository is disposed, when the success handler runs.
            var result = default(SelbeLix.Payment.Contracts.Interfaces.IPaymentServiceResult);
            var tenantProfile = default(SelbeLix.WAP.Billing.Common.Contracts.ITenantBasicProfile);
            using (var repo = this.RepoFactory.Create()) {
                var userId = input.UserId;
                tenantProfile = repo.GetTenantProfileByUserId(userId);
                if (tenantProfile == null)
                    throw new SelbeLixOpError("You are yet to create your Basic Profile. Please set it up first.");

                // 2. Get the connections.
                var paymentRepo = (IPaymentRepository)repo;
                // Uses the same connection lookup as the definition action, so the posted form is
                // processed against the gateway it was built for.
                var connection = paymentRepo.GetPaymentGatewayConnections().FirstOrDefault(x => x.Name == CyberSourcePaymentGateway);
                if (connection == null)
                    throw new SelbeLixOpError("No Payment Gateway Connections have been defined. Please contact Administrator.");

                var customerProfile = PaymentsControllerHelper.MapToCustomerProfile(tenantProfile);
                var profile = paymentRepo.GetTenantPaymentProfileByBasicProfileId(tenantProfile.Id);
                
                // The create-or-update choice is made again at post time instead of being trusted
                // from the form, so a profile saved between GET and POST is updated rather than
                // duplicated.
                if (profile == null)
                    result = _paymentProfileService.OnCreateTenantPaymentProfile(customerProfile, CyberSourcePaymentGateway, connection.Id, input.Params);
                else
                    result = _paymentProfileService.OnUpdateTenantPaymentProfile(customerProfile, profile, CyberSourcePaymentGateway, connection.Id, input.Params);
            }

            // After the profile is created. 
            if (result.IsSuccess) 
                OnTenantPaymentProfileCreationSuccess(tenantProfile.UserId);
            
            // The success handler runs only after the first repository is closed and opens its
            // own; a failed result skips any signup state change.
            return new PaymentServiceResultOut(result);
        }

        /// <summary>
        /// Runs after any successful profile create or update, by a tenant or an administrator, and
        /// moves the tenant out of the pre-payment signup states.
        /// </summary>
        private void OnTenantPaymentProfileCreationSuccess(string userId) {
            using (var repo = this.RepoFactory.Create()) {
                var profile = repo.GetTenantProfileByUserId(userId);

                // I do this because this method could be called by Administrator as well. 
                // We don't want to over-ride existing status. 
                if (profile.SignupState == SelbeLix.WAP.Billing.Common.Contracts.TenantSignupStateEnum.SignUpCompleted_PaymentProfileAvailable ||
                   profile.SignupState == SelbeLix.WAP.Billing.Common.Contracts.TenantSignupStateEnum.SignUpCompleted_PaymentProfileAvailable_PaymentFailing)
                    return;

                // Settings are read fresh from the app settings table on every call, so a change
                // to the auto-approve flag applies at once.
                var settings = new UserProfileSettings(new SettingsReader(repo.GetAppSettings().ToList()));
                // A missing or unparsable flag counts as false, so the default path is manual
                // approval.
                var autoApproveValidUsers = settings.IsAutoApproveSignupRequestsWithValidPaymentProfile.TryParseBool(false);
                // With the flag true the tenant is marked completed and gets the signup email;
                // otherwise the tenant waits for approval and the pending-request email is sent.
                if (autoApproveValidUsers) {
                    profile.SignupState = SelbeLix.WAP.Billing.Common.Contracts.TenantSignupStateEnum.SignUpCompleted_PaymentProfileAvailable;
                    UserSignupNotificationHelper.SendSignupEmailNotification(profile.Id, repo);
                } else {
                    profile.SignupState = SelbeLix.WAP.Billing.Common.Contracts.TenantSignupStateEnum.SignupRequestedResourcesAvailable_AwaitingApproval;
                    UserSignupNotificationHelper.SendPendingSignupRequestEmailNotification(profile.Id, repo);
                }

                // The new state is saved only after the notification call returns, so an exception
                // from the notification leaves the stored state unchanged.
                repo.SaveChanges();
            }
        }

        [HttpGet]
        public TenantPaymentCreateDefn GetTenantPaymentDefinition(string userId, long invoiceId, string ipAddress) {
            // userId is passed twice along with the role label "Tenant"; the helper builds the
            // payment form for the given invoice on the shared gateway.
            return PaymentsControllerHelper.GetTenantPaymentCreateDefn(userId, invoiceId, CyberSourcePaymentGateway, this.RepoFactory, _paymentService, ipAddress, userId, "Tenant");
        }

        [HttpPost]
        [WebAPI.OutputCache.InvalidateCacheOutput("ListInvoices", typeof(TenantInvoicesController))]
        [WebAPI.OutputCache.InvalidateCacheOutput("ListInvoices", typeof(AdminInvoicesController))]
        public InvoicePaymentResultOut PostPayment(TenantPaymentProfileCreatePostBack input) {
            // Delegates to the shared helper with the same gateway and role label, so tenant and
            // admin payments follow one code path.
            return PaymentsControllerHelper.PostPayment(input, CyberSourcePaymentGateway, this.RepoFactory, _paymentService, "Tenant");
        }

        /// <summary>
        /// Tenant pays the Invoice with Stripe
        /// </summary>
        [HttpPost]
        [WebAPI.OutputCache.InvalidateCacheOutput("ListInvoices", typeof(TenantInvoicesController))]
        [WebAPI.OutputCache.InvalidateCacheOutput("ListInvoices", typeof(AdminInvoicesController))]
        public StripePaymentInfoOut PayInvoiceViaStripe(StripePaymentInfoIn stripePaymentInfoIn) {
            using (var repo = this.RepoFactory.Create()) {
                var repoInvoice = new BillingInvoicesRepository(repo);
                // The invoice must exist before any charge is attempted; a missing id stops here
                // with an operational error.
                var invoice = repoInvoice.GetBillingInvoice(stripePaymentInfoIn.InvoiceId);
                if (invoice == null)
                {
                    throw new SelbeLixOpError("Invoice is not found. Please check the details");
                }
                // The result's Paid flag alone decides the invoice status recorded next.
                StripePaymentInfoOut stripePaymentInfoOut = _paymentService.PayInvoiceViaStripe(stripePaymentInfoIn.StripeTokenIn, stripePaymentInfoIn.LoggedInUserId, invoice);
                // Each outcome records a status, so a declined charge marks the invoice failed
                // rather than leaving it unchanged.
                if (stripePaymentInfoOut.Paid) {
                    _invoiceService.MarkInvoiceAsPaid(stripePaymentInfoIn.InvoiceId);                }
                else {
                    _invoiceService.MarkInvoiceAsFailed(stripePaymentInfoIn.InvoiceId);
                }
                return stripePaymentInfoOut;
            }
        }

        /// <summary>
        /// Tenant pays the Invoice with Stripe using Credit Card
        /// </summary>
        [HttpPost]
        [WebAPI.OutputCache.InvalidateCacheOutput("ListInvoices", typeof(TenantInvoicesController))]
        [WebAPI.OutputCache.InvalidateCacheOutput("ListInvoices", typeof(AdminInvoicesController))]
        public string PayInvoiceViaStripeWithCreditCard(StripeCardOptionsIn stripecardOptionIn) {
            using (var repo = this.RepoFactory.Create()) {
                var repoInvoice = new BillingInvoicesRepository(repo);
                var invoice = repoInvoice.GetBillingInvoice(stripecardOptionIn.InvoiceId);
                if (invoice == null) {
                    throw new SelbeLixOpError("Invoice is not found. Please check the details");
                }
                // Unlike the token-based action, no paid flag is checked here: the invoice is
                // marked paid whenever this call returns without throwing.
                _paymentService.PayInvoiceViaStripeWithCreditCard(stripecardOptionIn, invoice);
                // The invoice service receives only the id, not the loaded invoice entity.
                _invoiceService.MarkInvoiceAsPaid(stripecardOptionIn.InvoiceId);
                return "success";
            }
        }
        /// <summary>
        /// Get App Setting values. For example, Stripe publishable key.
        /// </summary>
        [HttpGet]
        public string GetAppSettingValue(string group, string key) {
            // Returns whatever value the payment service holds for the group and key pair, for
            // example a publishable key needed by the browser.
            return _paymentService.GetAppSettingValue(group, key);
        }

        /// <summary>
        /// The invoice id comes from the request body as a bare number, not from the query string.
        /// </summary>
        [HttpPost]
        public void MarkInvoiceAsInProgress([FromBody] long invoiceId) {
            _invoiceService.MarkInvoiceAsInProgress(invoiceId);
        }

        [HttpGet]
        public PayUMoneySettings GetPayUMoneySettings() {
            // Unlike the other actions, this one reads no tenant or invoice data and only returns
            // the connection settings from the payment service.
            return _paymentService.GetPayUMoneyConnection();
        }
    }
}
