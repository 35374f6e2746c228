/*
 * Receives hybr service notification events through a reader picked from the "HybrSettings" app
 * settings (the Trisul API or an Azure storage queue), and EventNotificationProcessor passes each
 * one to EventHandler. Tenant management subscription events are mapped from their JSON payload to
 * a WapSubscription and then created, updated or deleted through the billing admin API. Request
 * management service offer purchases are stored as service catalog transaction logs. If the
 * constructor cannot build _eventProcessor, DoProcessing only logs an error. Handler errors are
 * logged and rethrown so that the event processor sees each failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Common.Lanvitor;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;

using SelbeLix.WAP.Billing.UsageAggregator.Settings;
using Newtonsoft.Json;
using Trisul.Org.Cloud.Contracts.Events;
using Trisul.Org.Cloud.Service.EventProcessor;
using OperationType = Trisul.Org.Cloud.Contracts.Events.OperationType;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors
{
    internal class TrisulSubscriptionEventProcessor : BillingJobProcessorBase
    {
        /// <summary>
        /// Passed to both the reader and the EventNotificationProcessor as their instance name.
        /// </summary>
        private static readonly string InstanceName = typeof(TrisulSubscriptionEventProcessor).FullName;
        private static readonly string SourceName = "TrisulSubscriptionEventProcessor";

        /// <summary>
        /// Stays null when the constructor's try block fails, and DoProcessing checks for that.
        /// </summary>
        private readonly EventNotificationProcessor _eventProcessor;
        private readonly ApiClient.SelbeLixBillingAdminClient _adminClient;
       

        public TrisulSubscriptionEventProcessor(TrisulSubscriptionEventProcessorSettings settings,
            CoreSettings coreSettings, string instanceIdentifier, IStateManager stateManager,
            IAgentManager agentManager, ISelbeLixBillingRepositoryFactory repoFactory) : base(settings, instanceIdentifier,
            stateManager, agentManager, repoFactory)
        {
            // Built outside the try block, so a missing or malformed BillingApiUrl makes the
            // constructor itself throw instead of being logged.
            _adminClient = new ApiClient.SelbeLixBillingAdminClient(
                new Uri(coreSettings.BillingApiUrl), coreSettings.BillingApiUserName, coreSettings.BillingApiPassword);
            try
            {
                IEventNotificationReader eventNotificationReader;
                var eventProcessorSettings = new EventProcessorSettings()
                {
                    ReadBatchSize = settings.ReadBatchSize.TryParseInt(),
                    MaxPushBackInterval = settings.ErrorBackoffIntervalSeconds.TryParseInt(),
                };

                using (var repo = repoFactory.Create())
                {
                    // The settings are read while the repository is open, and every value the
                    // readers need is copied out before the using block disposes it.
                    var hybrSettings = new HybrSettings(new SelbeLix.Billing.WAP.Settings.SettingsReader((repo.GetAppSettings("HybrSettings"))));
                    // Lowercasing makes the match case-insensitive; a null source falls to the
                    // default case and throws.
                    switch (hybrSettings.HybrServiceNotificationEventSource?.ToLower())
                    {
                        case "trisulapi":

                            // The endpoint, user name and password are all required before the API
                            // reader is built.
                            if (hybrSettings.HybrApiEndpoint.IsNullOrEmpty() || hybrSettings.HybrApiUsername.IsNullOrEmpty() || hybrSettings.HybrApiPassword.IsNullOrEmpty())
                            {
                                throw new Exception("Hybr Api Endpoint settings not found.");
                            }

                            eventProcessorSettings.AuthenticationType = AuthenticationType.AzureB2C;
                            eventProcessorSettings.EventEndpointBaseAddress = hybrSettings.HybrApiEndpoint;
                            eventProcessorSettings.TrisulApiUsername = hybrSettings.HybrApiUsername;
                            eventProcessorSettings.TrisulApiPassword = hybrSettings.HybrApiPassword;
                            eventNotificationReader = new TrisulApiEventNotificationReader(eventProcessorSettings, Constants.RegisteredServiceName, InstanceName);
                            break;
                        case "azurestoragequeue":
                            if (!hybrSettings.ServiceNotificationQueueSasUri.IsNullOrEmpty())
                            {
                                // Only the SAS URI configures the queue reader; the batch size and
                                // backoff still reach the processor through eventProcessorSettings
                                // at construction below.
                                eventNotificationReader = new AzureQueueEventNotificationReader(hybrSettings.ServiceNotificationQueueSasUri);
                                break;
                            }
                            throw new Exception("Hybr ServiceNotificationQueueSasUri settings not found.");
                        default:
                            throw new Exception("Invalid " + SourceName + ".EventSource setting found '" + settings.EventSource +
                                                "'.");
                    }
                }

                // EventHandler is the callback run for each notification the reader delivers.
                _eventProcessor = new EventNotificationProcessor(eventNotificationReader,
                    EventHandler, eventProcessorSettings, InstanceName);
            }
            catch (Exception processorEx)
            {
                var errorLog = string.Format("Exception while initializing Trisul Subscription event processor.\nException:\n{0}", processorEx);
                // Every initialization failure is caught here and logged only in a hybr build, so
                // the object is still created with _eventProcessor left null.
                if (BillingBuildConfigurationHelper.IsHybr())
                {
                    Log.WriteError(SourceName, errorLog);
                }
            }
        }

        internal override async Task<bool> DoProcessing()
        {
            try
            {
                if (_eventProcessor == null)
                {
                    // Raised only to reach the shared catch block below, which logs it.
                    throw new Exception("Trisul Event Processor should not be null.");
                }

                await _eventProcessor.Start();

            }
            catch (Exception processorEx)
            {
                var errorLog = string.Format("Exception while processing Trisul notification events.\nException:\n{0}",
                    processorEx);
                if (BillingBuildConfigurationHelper.IsHybr())
                {
                    Log.WriteError(SourceName, errorLog);
                }
            }

            // The result is false whether Start completed or threw.
            return await Task.FromResult(false);
        }

        /// <summary>
        /// Wraps each notification with debug-only receive and processed logs. InvalidDataException
        /// marks a malformed payload and gets the parsing message, and any other failure gets the
        /// generic one. Both are rethrown to the event processor.
        /// </summary>
        private async Task EventHandler(ServiceEventNotification notification)
        {
            try
            {
                if (BillingBuildConfigurationHelper.IsDebug())
                {
                    Log.WriteInfo(SourceName, $"{SourceName} Received a service notification event. {notification.EventNotification.EventNotificationId}");
                }


                await ProcessEventInternalAsync(notification);

                if (BillingBuildConfigurationHelper.IsDebug())
                {
                    Log.WriteInfo(SourceName, $"{SourceName} Processed a service notification event. {notification.EventNotification.EventNotificationId}");
                }
            }
            catch (InvalidDataException parsingEx)
            {
                var errorMsg = "Error parsing the service notification event in " + SourceName + ".";
                Log.WriteError(SourceName, errorMsg, parsingEx);
                throw;
            }
            catch (Exception ex)
            {
                var errorMsg = "Error processing an " + SourceName + " event.";
                Log.WriteError(SourceName, errorMsg, ex);
                throw;
            }
        }

        private async Task ProcessEventInternalAsync(ServiceEventNotification notification)
        {
            // Thrown as InvalidDataException so EventHandler reports it as a parsing error.
            if (notification?.Event == null || notification.EventNotification == null)
            {
                throw new InvalidDataException("ServiceEventNotification should not be null.");
            }

            // Sources other than these two match no case and return without error.
            switch (notification.Event.Source)
            {
                case EventSource.TenantManagementService:
                    await ProcessTenantManagementEventsAsync(notification);
                    break;
                case EventSource.RequestManagementService:
                    ProcessRequestManagementServiceEvents(notification);
                    break;
            }
        }

        private async Task ProcessTenantManagementEventsAsync(ServiceEventNotification notification)
        {
            switch (notification.Event.EntityType)
            {
                // Subscription and SubscriptionUser entities take the same path and are mapped as
                // a whole subscription.
                case EventEntityType.Subscription:
                case EventEntityType.SubscriptionUser:
                    await ProcessSubscriptionEvent(notification);
                    break;

                default:
                    throw new Exception($"Exception while processing subscription event {notification.Event.EventId}.\nEntity Id:{notification.Event.EntityId}");
            }
        }

        private async Task ProcessSubscriptionEvent(ServiceEventNotification notification)
        {
            switch (notification.Event.OperationType)
            {
                // Create and Update parse the payload, while Delete needs only the event's
                // EntityId.
                case OperationType.Create:
                    var subscription = MapToWapSubscription(notification);

                    await AddSubscription(subscription);
                    break;
                case OperationType.Update:
                    var updateSubscription = MapToWapSubscription(notification);

                    await UpdateSubscription(updateSubscription);
                    break;

                case OperationType.Delete:
                    await DeleteSubscription(notification.Event.EntityId);
                    break;
                // These three operation types are accepted with no billing call.
                case OperationType.CreateAlreadyExists:
                    break;
                case OperationType.UpdateNotFound:
                    break;
                case OperationType.Unprocessed:
                    break;

                default:
                    throw new Exception(
                        $"Exception while processing subscription event notification '{notification.EventNotification?.EventNotificationId}'.");
            }
        }

        private async Task AddSubscription(WapSubscription wapSubscription)
        {
            // The list is empty when the payload carried no ServiceQuotaSettingsJson, so a create
            // without a pricing profile is rejected. UpdateSubscription has no such check.
            if (!wapSubscription.QuotaSettings.Any())
            {
                throw new InvalidDataException(
                    "SelbeLixBilling Pricing Profile Service Quota settings not found.");
            }

            try
            {
                await _adminClient.AddSubscriptionAsync(wapSubscription);
            }
            catch (Exception e)
            {
                // Wrapped with the subscription id, and the API error is kept as the inner
                // exception.
                throw new Exception("Exception while requesting Billing API to create subscription: " + wapSubscription.SubscriptionId + ".", e);
            }
        }

        private async Task UpdateSubscription(WapSubscription wapSubscription)
        {
            try
            {
                await _adminClient.UpdateSubscriptionAsync(wapSubscription);
            }
            catch (Exception e)
            {
                throw new Exception("Exception while requesting Billing API to update subscription: " + wapSubscription.SubscriptionId + ".", e);
            }
        }


        private async Task DeleteSubscription(string subscriptionId)
        {
            try
            {
                await _adminClient.DeleteSubscriptionAsync(subscriptionId);
            }
            catch (Exception e)
            {
                throw new Exception("Exception while requesting Billing API to delete subscription: " + subscriptionId + ".", e);
            }
        }

        /// <summary>
        /// The payload must be a JSON array with exactly one subscription. "[]" fails the null
        /// check and a two-element array fails the count check. Every failure, including JSON
        /// errors, is rethrown as InvalidDataException together with the raw payload.
        /// </summary>
        private static WapSubscription MapToWapSubscription(ServiceEventNotification notification)
        {
            var notificationPayLoad = notification.EventNotification.NotificationPayLoad;
            try
            {

                var wapQuotaSettings = new List<QuotaSetting>();
                // A payload of "null" yields a null list, and FirstOrDefault then throws, which
                // the catch below converts.
                var subscriptionEvents = JsonConvert.DeserializeObject<List<LanvitorSubscriptionEvent>>(notificationPayLoad);
                var eventSubscription = subscriptionEvents.FirstOrDefault();

                if (eventSubscription == null)
                {
                    throw new Exception("Subscription information should not be null.");
                }

                if (subscriptionEvents.Count > 1)
                {
                    throw new Exception("More than one subscription information found.");
                }

                // Only one quota entry, PricingProfileId, is produced. Its value can be null when
                // the quota JSON lacks the id, yet the entry still counts for AddSubscription's
                // non-empty check.
                if (eventSubscription.ServiceQuotaSettingsJson != null)
                {
                    var serviceQuota = JsonConvert.DeserializeObject<ServiceQuota>(eventSubscription.ServiceQuotaSettingsJson);
                    wapQuotaSettings.Add(new QuotaSetting
                    {
                        Key = "PricingProfileId",
                        Value = serviceQuota?.PricingProfileId?.ToString()
                    });
                }


                return new WapSubscription()
                {
                    SubscriptionId = eventSubscription.Id.ToString(),
                    SubscriptionName = eventSubscription.SubscriptionName,
                    AdminId = eventSubscription.CreatedByUserId,
                    QuotaSettings = wapQuotaSettings
                };
            }
            catch (Exception exception)
            {
                throw new InvalidDataException($"Error while mapping Trisul subscription to Billing subscription.\n\nEntity: {notificationPayLoad}.", exception);
            }

        }


        /// <summary>
        /// Only ServiceOffer entities are supported, and anything else throws to the handler.
        /// </summary>
        private void ProcessRequestManagementServiceEvents(ServiceEventNotification notification)
        {
            switch (notification.Event.EntityType)
            {
                case EventEntityType.ServiceOffer:
                    ProcessServiceCatalogOfferEvent(notification);
                    break;

                default:
                    throw new Exception("Unsupported Hybr Service Catalog event type found.");
            }
        }

        private void ProcessServiceCatalogOfferEvent(ServiceEventNotification notification)
        {
            // Only Create, treated as a purchase, is handled.
            switch (notification.Event.OperationType)
            {
                case OperationType.Create:
                    LogServiceCatalogPurchase(notification);
                    break;

                default:
                    throw new Exception("Unsupported Hybr Service Catalog purchase operation found.");
            }
        }

        private void LogServiceCatalogPurchase(ServiceEventNotification notification)
        {
            // Mapping runs before the repository is opened, so a bad payload fails before any
            // database work.
            var transactionLog = MapQueueDataToServiceCatalogTransactionLogIn(notification);
            using (var repo = RepoFactory.Create())
            {
                var serviceCatalogRepo = new ServiceCatalogTransactionLogRepository(repo);
                // AddOrUpdate only stages the row; SaveChanges commits it.
                serviceCatalogRepo.AddOrUpdate(transactionLog);
                repo.SaveChanges();
            }
        }

        private ServiceCatalogTransactionLogIn MapQueueDataToServiceCatalogTransactionLogIn(ServiceEventNotification notification)
        {

            try
            {
                // Unlike subscription events, this payload is a single JSON object, not an array.
                var requestInfo =
                    JsonConvert.DeserializeObject<TrisulRequestApprovalInfoOut>(
                        notification.EventNotification.NotificationPayLoad);

                return new ServiceCatalogTransactionLogIn()
                {
                    SubscriptionId = requestInfo.SubscriptionId,
                    OfferId = requestInfo.OfferId,
                    OfferName = requestInfo.OfferName,
                    Description = requestInfo.Description,
                    BillableAmount = requestInfo.Amount,
                };
            }
            catch (Exception ex)
            {
                // The message embeds the event's EventPayLoad and the full exception text.
                throw new InvalidDataException(
                    $"Error while syncing Hybr Service Catalog purchase to Billing subscription.\n\nEntity: {notification.Event.EventPayLoad}\n\nException\n{ex}", ex);
            }
        }


    }
}
