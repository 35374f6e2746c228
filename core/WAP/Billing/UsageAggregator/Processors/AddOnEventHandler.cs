/*
 * Reconciles a subscription's add-ons in the billing database with the add-on list WAP reports for
 * it, driven by add-on notification events. ProcessAddOnEvent skips events that are not new and
 * add-ons whose plan data lacks a pricing profile quota, then hands off to
 * ProcessAddOnEventRecord. That method loads the WAP subscription and the database rows and, for
 * DELETE or POST events, runs the deletion sync before the addition sync. Both sync steps work
 * from the same snapshot of non-deleted database add-ons, each opens its own repository, and each
 * saves changes once per add-on. WAP lookup failures are logged and end processing without an
 * exception, while database failures are logged and rethrown.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Common.WAPContracts;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using Microsoft.WindowsAzure.Server.AdminManagement;
using Microsoft.WindowsAzure.Server.Management;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors
{
    internal class AddOnEventHandler
    {
        private readonly ISelbeLixBillingRepositoryFactory _repoFactory;
        /// <summary>
        /// Public source name used in every log entry this handler writes.
        /// </summary>
        public const string LogSourceName = "UsageEventsProcessor";
        private readonly NotificationsSettings _notificationSettings;
        private readonly AdminManagementClient _adminClient;
        private readonly CoreSettings _coreSettings;

        public AddOnEventHandler(
            ISelbeLixBillingRepositoryFactory repoFactory,
            NotificationsSettings notificationSettings,
            CoreSettings coreSettings )
        {
            _repoFactory = repoFactory;
            _notificationSettings = notificationSettings;
            // The admin client comes from the shared WAP helper at construction rather than from
            // the constructor's arguments, so every event processed by this instance uses that one
            // client.
            _adminClient = WAPAdminHelper.GetWAPHelper().GetAdminClient();
            _coreSettings = coreSettings;
        }

        public async Task ProcessAddOnEvent( AddOnEventRecord addOnEvent )
        {
            // Only events still in the New state are handled; ProcessAddOnEventRecord repeats this
            // check so it also guards itself.
            if ( addOnEvent.State != NotificationState.New )
                return;

            string ourRpServiceName = Constants.RegisteredServiceName;
            // Quota setting name looked up under the registered resource provider service; a null
            // value from GetAddOnQuotaValue means the plan add-on carries no pricing profile.
            string ppQuotaName = "PricingProfileId";
            string addOnId = addOnEvent.Entity.AddOnId;
            string subscriptionId = addOnEvent.EntityParentId;

            PlanAddOn planAddOn;
            try
            {
                // A ManagementClientException here is logged and swallowed, so the event produces
                // no database change and the caller sees no error.
                planAddOn = await _adminClient.GetAddOnAsync( addOnId );
            }
            catch ( ManagementClientException ex )
            {
                string message = string.Format( "Plan Addon data couldn't be retrieved from WAP. AddOn Id: {0} | SubscriptionId: {1}\nException:\n{2}",
                    addOnId, subscriptionId, ex );
                Log.WriteError( LogSourceName, message );
                return;
            }
            if ( WAPAdminHelper.GetAddOnQuotaValue( ourRpServiceName, ppQuotaName, planAddOn ) == null )
            {
                string message = string.Format( "Pricing Profile Id is not set in Plan Addon data received from WAP. AddOn Id: {0} | SubscriptionId: {1}",
                    addOnId, subscriptionId );
                Log.WriteError( LogSourceName, message );
                return; //Return because we can't create an Addon without a pricing profile Id. 
            }

            //To make sure this addon is not created twice, we make sure it wasn't created before. We use Subscription's AddOn List to determine if it was previously created
            await ProcessAddOnEventRecord( addOnEvent );
        }

        private async Task ProcessAddOnEventRecord( AddOnEventRecord addOnEvent )
        {
            if ( addOnEvent.State != NotificationState.New )
                return;

            string subscriptionId = addOnEvent.EntityParentId;

            AddOnEventEntity addOnEntity = addOnEvent.Entity;
            string addOnId = addOnEntity.AddOnId;
            string addOnInstanceId = addOnEntity.AddOnInstanceId;

            AdminSubscription adminSubscription;
            try
            {
                adminSubscription = await WAPAdminHelper.GetWAPHelper().GetAdminSubscription( subscriptionId );
            }
            catch ( ManagementClientException ex )
            {
                string message = string.Format( "Subscription data couldn't be retrieved from WAP. SubscriptionId: {0}\nException:\n{1}",
                    addOnEvent.EntityParentId, ex );
                Log.WriteError( LogSourceName, message );
                return;
            }

            IList<PlanAddOnReference> addOnsCurrentlySubscribedByTenant = adminSubscription.AddOnReferences;

            // Loads every add-on row for the subscription, deleted ones included; a database error
            // is logged and rethrown before the existence check below runs.
            var ourAddOnRecords = GetSubscriptionAddOnsInOurDb( subscriptionId );

            if ( !IsSubscriptionPresentInDb( subscriptionId ) )
            {
                string message = string.Format( "Subscription '{0}' is not available in SelbeLix Billing DB.", subscriptionId );
                Log.WriteError( LogSourceName, message );
                return;
            }


            // This filtered snapshot is passed to both sync steps, so the addition step compares
            // against the rows as they were before the deletion step ran.
            var addOnsInDbNotMarkedDeleted = ourAddOnRecords.GetSubscriptionAddOnsNotMarkedDeleted( subscriptionId );

            // Only DELETE and POST trigger a sync; any other method ends here with nothing
            // written. Neither sync uses this event's own add-on id: both recompute the difference
            // between the full WAP list and the database rows, so one event can reconcile several
            // add-ons.
            if ( addOnEvent.Method == "DELETE" || addOnEvent.Method == "POST" )
            {
                SyncAddOnsThatWereDeleted( subscriptionId, adminSubscription.SubscriptionName, addOnsCurrentlySubscribedByTenant, addOnsInDbNotMarkedDeleted );

                SyncAddOnsThatWereAdded( subscriptionId, addOnsInDbNotMarkedDeleted, addOnsCurrentlySubscribedByTenant );
            }
        }

        /// <summary>
        /// Opens and disposes a separate repository just for this existence query.
        /// </summary>
        private bool IsSubscriptionPresentInDb( string subscriptionId )
        {
            using ( var repo = _repoFactory.Create() )
            {
                return repo.IsAnySubscription( S => S.SubscriptionId == subscriptionId );
            }
        }

        private SubscriptionAddOnsInOurDb GetSubscriptionAddOnsInOurDb( string subscriptionId )
        {
            using ( var repo = _repoFactory.Create() )
            {
                try
                {
                    var subscriptionAddOns = repo
                        .GetAddOnList( SAddOn => SAddOn.SubscriptionId == subscriptionId ).ToList();

                    return new SubscriptionAddOnsInOurDb( subscriptionAddOns );
                }
                catch ( Exception ex )
                {
                    Log.WriteError( LogSourceName, "Exception while fetching Add-Ons in DB.\nException:\n" + ex );
                    // Rethrowing sends the failure up through ProcessAddOnEvent to its caller.
                    throw;
                }
            }
        }

        private void SyncAddOnsThatWereAdded( string subscriptionId, SubscriptionAddOnsInOurDb addOnsInDbNotMarkedDeleted, IList<PlanAddOnReference> addOnsCurrentlySubscribedByTenant )
        {
            // One repository is shared by the whole loop, and changes are saved per add-on, so
            // add-ons handled before a failure stay committed.
            var newlyAddedAddOns = addOnsInDbNotMarkedDeleted.FindAddOnsAddedInWap( addOnsCurrentlySubscribedByTenant );
            using ( var repo = _repoFactory.Create() )
            {
                foreach ( var addedAddOn in newlyAddedAddOns )
                {
                    // Taken once per add-on so the request row's created and updated times are
                    // identical.
                    DateTime createdTime = DateTime.UtcNow;
                    string addOnInstanceId = addedAddOn.AddOnInstanceId;
                    string addOnId = addedAddOn.AddOnId;
                    try
                    {
                        // The display name is read from WAP for each add-on; a failure here is
                        // caught below and stops the remaining add-ons.
                        string addOnName = WAPAdminHelper.GetWAPHelper().GetPlanAddOnById( addedAddOn.AddOnId ).DisplayName;
                        // Both presence checks run before anything is added, so they reflect the
                        // database before this iteration. Example: instance absent and request
                        // present adds only the add-on reference and then saves; instance present
                        // skips both inserts and logs a warning.
                        var SubscriptionAddOnIsPresent = repo.IsAddOnInstancePresent( subscriptionId, addOnId, addOnInstanceId );
                        var AddonRequestIsPresent = repo.IsAddOnRequestPresent( subscriptionId, addOnId, addOnInstanceId );
                        if ( !SubscriptionAddOnIsPresent )
                        {
                            repo.AddSubscriptionAddOnRef( subscriptionId, addedAddOn, addOnName );
                            if ( !AddonRequestIsPresent )
                            {
                                // New request rows start in the NoAction status, and their AdminId
                                // is copied from the subscription row in the database.
                                var AddonRequest = new AddOnRequestStatusData
                                {
                                    SubscriptionId = subscriptionId,
                                    AdminId = repo.GetSubscriptionById( subscriptionId ).AdminId,
                                    AddOnId = addOnId,
                                    AddOnInstanceId = addOnInstanceId,
                                    AddOnName = addOnName,
                                    RequestStatus = AddOnStatusEnum.NoAction,
                                    CreatedTime = createdTime,
                                    UpdatedTime = createdTime
                                };
                                repo.Add( AddonRequest );
                            }
                            // Commits the reference and any request row together for this add-on
                            // only.
                            repo.SaveChanges();
                        }
                        else
                        {
                            string errorMessage = string.Format(
                                "Somehow this AddOn is already present in DB. AddOnId: {0} | AddOnInstanceId: {1} | SubscriptionId: {2}" +
                                "\nSo not adding it again.",
                                addOnId, addOnInstanceId, subscriptionId );
                            Log.WriteWarning( LogSourceName, errorMessage );
                        }   
                    }
                    catch ( Exception ex )
                    {
                        string message = string.Format(
                            "Error creating Subscription AddOn in our DB. AddOnInstance Id: {0} | SubscriptionId: {1}" +
                            "\nException:\n{2}", addOnInstanceId, subscriptionId, ex );
                        Log.WriteError( LogSourceName, message );
                        // Rethrowing ends the loop, so later add-ons in the list are not processed
                        // for this event.
                        throw;
                    }
                }
            }
        }

        private void SyncAddOnsThatWereDeleted( string subscriptionId, string subName, IList<PlanAddOnReference> addOnsCurrentlySubscribedByTenant, SubscriptionAddOnsInOurDb addOnsInOurDbNotMarkedDeleted )
        {
            // Each add-on returned here has its add-on row and request row removed by instance id,
            // then a deletion email may be sent.
            List<ISubscriptionAddOnData> deletedAddOns = addOnsInOurDbNotMarkedDeleted.FindAddOnsDeletedInWap( addOnsCurrentlySubscribedByTenant );

            using ( var repo = _repoFactory.Create() )
            {
                foreach ( var deletedAddOn in deletedAddOns )
                {
                    string addOnInstanceId = deletedAddOn.AddOnInstanceId;
                    try
                    {
                        repo.DeleteAddOnByInstanceId( subscriptionId, addOnInstanceId );
                        repo.DeleteAddOnRequestByInstanceId( subscriptionId, addOnInstanceId );
                        // The deletions are committed before the email step, so an exception from
                        // EmailHelper still leaves this add-on removed but is caught below, logged
                        // as a deletion error and stops the loop.
                        repo.SaveChanges();
                        // A new EmailHelper is built for each add-on and shares this loop's
                        // repository.
                        EmailHelper helper = new EmailHelper(_notificationSettings, _coreSettings, repo);
                        // ShouldSendEmail decides per subscription, with null passed as its second
                        // argument.
                        if ( helper.ShouldSendEmail( subscriptionId, null ) )
                        {
                            helper.SendAddOnDeletionEmailMessage( deletedAddOn.AdminId,  subscriptionId,  subName,  deletedAddOn.AddOnName,  addOnInstanceId,  deletedAddOn.AddOnId );
                        }
                        string message = string.Format( "Marked Subscription AddOn as Deleted. AddOnInstance Id: {0} SubscriptionId: {1}",
                            addOnInstanceId, subscriptionId );
                        Log.WriteInfo( LogSourceName, message );
                    }
                    catch ( Exception ex )
                    {
                        string message = string.Format(
                            "Error deleting Subscription AddOn. AddOnInstance Id: {0} | SubscriptionId: {1}" +
                            "\nException:\n{2}", addOnInstanceId, subscriptionId, ex );
                        Log.WriteError( LogSourceName, message );
                        // Rethrowing stops the remaining deletions and skips the addition sync,
                        // because SyncAddOnsThatWereAdded runs only after this method returns.
                        throw;
                    }
                }
            }
        }
    }
}
