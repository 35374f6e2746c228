/*
 * A Web API controller that answers usage events for subscriptions and plan add-ons with either
 * 200 OK to allow the change or 403 Forbidden to decline it. A subscription DELETE is allowed only
 * when the subscriptions service approves it, and a refusal is logged with the subscription's
 * expiry date. For add-ons that have the VAC flag, a POST queues an "Add" operation and an
 * approved DELETE queues a "Delete" operation. The price endpoints always return "N/A". The
 * constructor builds a BillingAdapterService from RepoFactory and logs the exception if that
 * fails.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using SelbeLix.Billing.WAP.Services;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.WAPContracts;
using SelbeLix.WAP.Common.ManagementAdapters.Monitoring;
using Microsoft.WindowsAzure.Server.Management;
using SelbeLix.Billing.WAP.ViewModels;


namespace SelbeLix.WAP.Billing.Api.Controllers
{
    public class BillingAdapterController : BillingCommonApiController
    {
       
        /// <summary>
        /// This is an instance field, so each controller instance builds its own service.
        /// </summary>
        private BillingAdapterService _billingAdapterService;

        public BillingAdapterController()
        {
            Init();
        }

        private void Init()
        {
            if (_billingAdapterService != null)
            {
                return;
            }

            try
            {
                _billingAdapterService = new BillingAdapterService(RepoFactory);
            }
            catch (Exception ex)
            {
                // The full exception text is logged under the controller's type name, and the
                // field stays null.
                Common.Log.WriteError(GetType().Name,"DB Initialization error: {0}", ex.ToString());
            }
        }
        /// <summary>
        /// The log source used when a subscription deletion is declined.
        /// </summary>
        public static readonly string LogSourceName = "DeletionBlock";

        #region API methods for Addon and plans price

        [HttpGet]
        [ActionName("addonPrice")]
        public string AddonPrice(string id, string region, string username, string subscriptionId)
        {
            // Returns the literal "N/A" for any arguments, as PlanPrice does.
            return "N/A";
        }

        [HttpGet]
        [ActionName("planPrice")]
        public string PlanPrice(string id, string region, string username)
        {
            return "N/A";
        }

        #endregion

        /// <summary>
        /// Subscription deletion
        /// </summary>
        [HttpPost]
        [ActionName("subscriptions")]
        public HttpResponseMessage Subscriptions(UsageEvent<Subscription> usageEvent)
        {
            HttpResponseMessage resp;
            string id = usageEvent.Entity.SubscriptionID;
            // Only DELETE can be refused, and POST or any other method gets 200 OK.
            switch (usageEvent.Method)
            {
                case "POST":
                     resp = Request.CreateResponse(HttpStatusCode.OK, @"OK");
                    break;

                case "DELETE":
                        if (IsAllowedToDeleteSubscription(id))
                        {
                            resp = Request.CreateResponse(HttpStatusCode.OK, @"OK");
                            break;
                        }
                        // The expiry date is fetched only for the log message, and a null date
                        // appears as empty text in it.
                        DateTime? expiryDate = _billingAdapterService.GetExpiryDatForSubscription(id);
                        var message = string.Format("Subscription {0} can't be deleted before its expiry date ({1}).", id, expiryDate);
                        Log.WriteError(LogSourceName, message);
                        // The caller only sees "Declined", while the reason with the expiry date
                        // goes to the log.
                        resp = Request.CreateErrorResponse(HttpStatusCode.Forbidden, "Declined");
                    
                    break;
                default:
                    resp = Request.CreateResponse(HttpStatusCode.OK, @"OK");
                    break;
            }

            return resp;
        }
        [HttpPost]
        [ActionName("subscriptionAddons")]
        public HttpResponseMessage SubscriptionAddons(UsageEvent<PlanAddOnReference> usageEvent)
        {
            // Only the DELETE branch can set this to false, so every other method is allowed.
            bool isAddonAllowed = true;
            HttpResponseMessage resp;
            string addonId = usageEvent.Entity.AddOnId;
            // Looked up once before the switch because both the POST and DELETE branches need it.
            bool vacEnabled = _billingAdapterService.IsVacEnabledInAddon(addonId);
            switch (usageEvent.Method)
            {
                case "POST":
                    if (vacEnabled)
                    {
                        // For an add-on with the VAC flag, an "Add" operation is queued for the
                        // parent entity and the add-on, and the add is still allowed.
                        _billingAdapterService.QueueVacAddOnCrudOperationTemplate(usageEvent.EntityParentId,
                                                                                  addonId,
                                                                                  "Add");
                    }
                    
                    isAddonAllowed=true;
                    break;
                case "DELETE":
                    // The VAC flag is passed into the deletion check, and "Delete" is queued only
                    // after approval, so a refused deletion queues nothing.
                    isAddonAllowed = _billingAdapterService.CanAddOnBeDeleted(usageEvent.EntityParentId, addonId,vacEnabled);
                    if (isAddonAllowed && vacEnabled)
                    {
                        _billingAdapterService.QueueVacAddOnCrudOperationTemplate(usageEvent.EntityParentId,
                                                                                  addonId,
                                                                                  "Delete");
                    }
                    break;
                default:
                    isAddonAllowed = true;
                    break;
            }
            if (isAddonAllowed)
            {
                 resp = Request.CreateResponse(HttpStatusCode.OK, @"OK");
            }
            else
            {
                // A fixed message returned with the 403, with no details about the specific
                // add-on.
                const string message = "Quota\u00A0validation\u00A0failed.\u00A0Check\u00A0details\u00A0or\u00A0please\u00A0contact\u00A0administrator.";
                resp = Request.CreateErrorResponse(HttpStatusCode.Forbidden, message);
            }

            return resp;
        }
        #region Private methods

        private  bool IsAllowedToDeleteSubscription(string subId)
        {
            // A new subscriptions service is created from RepoFactory on each call, and its answer
            // for the id is returned unchanged.
            var subService = RPSettingsService.CreateSubscriptionsService(RepoFactory);

           return subService.IsAllowedToDeleteSubscription(subId);
        }

        #endregion

    }
}
