/*
 * Runs as a scheduled task that reads service notification events and applies them to the VConnect
 * database. The constructor passes a 60-second interval to the task base, picks an event reader
 * from the HybrSettings app settings, and builds one EventNotificationProcessor that every
 * DoProcess call starts and waits on. The processor hands each notification to EventHandler.
 * EventHandler routes it by event source, entity type and operation type, either to subscription
 * create, update or delete, or to a CSP subscription deployment record. Creating a subscription
 * checks license quotas first, then stores the subscription and gives its admin the owner role on
 * the subscription's default resource group.
 */
using SelbeLix.ApiClient.DataContracts;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Engine;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Azure.Provisioning.DataContracts;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceGroups;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using SelbeLix.WAP.VConnect.Public.Contracts;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Trisul.Org.Cloud.Contracts;
using Trisul.Org.Cloud.Contracts.Events;
using Trisul.Org.Cloud.Service.EventProcessor;
using SelbeLix.Operations.Persistence.Sql;
using System.Data.Entity;
using OperationType = Trisul.Org.Cloud.Contracts.Events.OperationType;

namespace SelbeLix.WAP.VConnect.Azure.Provisioning.Admin
{
    public class SubscriptionsNotifier : VConnectScheduledTaskBase
    {
        /// <summary>
        /// Used as the log source, the scheduled task name passed to the base, the source name for
        /// the API reader, and text in error messages.
        /// </summary>
        private static readonly string SourceName = "SubscriptionsNotifier";
        private const string SelbeLixVConnect = "SelbeLixVConnect";
        /// <summary>
        /// Stays null when the constructor's setup fails, because the constructor's catch swallows
        /// the exception; DoProcess reports that state on each run.
        /// </summary>
        private readonly EventNotificationProcessor _eventProcessor;

        /// <summary>
        /// Any exception during setup is logged and not rethrown, so constructing this object does
        /// not fail when settings are missing or invalid.
        /// </summary>
        public SubscriptionsNotifier(IVConnectRepositoryFactory repositoryFactory)
            : base(repositoryFactory, SourceName, TimeSpan.FromSeconds(60))
        {
            try
            {
                IEventNotificationReader notificationReader;

                // This one settings object is given to the reader and to the processor; for the
                // API source the credentials below are added to it before either is built.
                var settings = new EventProcessorSettings
                {
                    ReadBatchSize = 20,
                    MaxPushBackInterval = 300
                };

                using (var repository = repositoryFactory.Create())
                {
                    var appSettings = repository.GetAppSettings("HybrSettings").ToList();

                    // GetValueOf never returns null, and ToLower makes the match case-insensitive,
                    // so "AzureStorageQueue" selects the queue case; a missing setting becomes ""
                    // and reaches the default case.
                    var eventSource = GetValueOf(appSettings, "HybrServiceNotificationEventSource");
                    switch (eventSource?.ToLower())
                    {
                        // Only leaves the switch, so execution continues to the API credential
                        // setup below.
                        case "trisulapi":
                            break;

                        case "azurestoragequeue":
                            // The queue reader needs only the SAS URI; the API endpoint and
                            // credentials are not read for this source.
                            var serviceNotificationQueueSasUri = GetValueOf(appSettings, "ServiceNotificationQueueSasUri");
                            if (!string.IsNullOrEmpty(serviceNotificationQueueSasUri))
                            {
                                notificationReader = new AzureQueueEventNotificationReader(serviceNotificationQueueSasUri);

                                _eventProcessor = new EventNotificationProcessor(notificationReader, EventHandler, settings, typeof(SubscriptionsNotifier).Name);

                                // Returns before the assignment after the using block; the using
                                // still disposes the repository on the way out.
                                return;
                            }

                            throw new InvalidOperationException("Hybr ServiceNotificationQueueSasUri AppSetting settings not found.");

                        // Any other value, including an empty or absent setting, throws into the
                        // constructor's catch and leaves the processor null.
                        default:
                            throw new InvalidOperationException($"Invalid {SourceName}.EventSource setting found '{eventSource}'.");
                    }

                    var hybrApiEndpoint = GetValueOf(appSettings, "HybrApiEndpoint");
                    var hybrApiKey = GetValueOf(appSettings, "HybrApiKey");
                    var hybrApiSecret = GetValueOf(appSettings, "HybrApiSecret");

                    // All three values must be non-empty; one missing value is enough to abort
                    // setup.
                    if (string.IsNullOrEmpty(hybrApiEndpoint) || string.IsNullOrEmpty(hybrApiKey) || string.IsNullOrEmpty(hybrApiSecret))
                    {
                        throw new InvalidOperationException("Lanvitor Api AppSettings not found.");
                    }

                    settings.AuthenticationType = AuthenticationType.Custom;
                    settings.EventEndpointBaseAddress = hybrApiEndpoint;
                    settings.LanvitorApiUsername = hybrApiKey;
                    settings.LanvitorApiPassword = hybrApiSecret;

                    notificationReader = new LanvitorApiEventNotificationReader(settings, SelbeLixVConnect, SourceName);
                }

                // notificationReader is definitely assigned here because every other path through
                // the switch either returns or throws.
                _eventProcessor = new EventNotificationProcessor(notificationReader, EventHandler, settings, typeof(SubscriptionsNotifier).Name);
            }
            catch (Exception ex)
            {
                var message = $"Exception while initializing Lanvitor Subscription event processor.\nException:\n{ex}";
                EventLogLogger.LogError(SourceName, message);
            }
        }

        /// <summary>
        /// Returns the value of the first entry whose key matches exactly, using case-sensitive
        /// ordinal comparison. A null list, a missing key or a null value all yield an empty
        /// string.
        /// </summary>
        private string GetValueOf(IEnumerable<IAppSettingData> settings, string key) => settings?.FirstOrDefault(s => s.Key == key)?.Value ?? string.Empty;

        public override void DoProcess()
        {
            try
            {
                // The throw goes to the catch below, which logs it again, so a failed setup
                // produces two log entries per run.
                if (_eventProcessor == null)
                {
                    const string warningMessage = "Lanvitor Event Processor should not be null.";
                    EventLogLogger.LogError(SourceName, warningMessage);
                    throw new ApplicationException(warningMessage);
                }

                // Wait blocks until Start's task completes and wraps any failure in an
                // AggregateException; the catch logs it, so nothing propagates to the base task.
                _eventProcessor.Start().Wait();
            }
            catch (Exception ex)
            {
                var message = $"Exception while processing Lanvitor notification events.\nException:\n{ex}";
                EventLogLogger.LogError(SourceName, message);
            }
        }

        /// <summary>
        /// Awaiting an already completed task does not yield, so the whole event runs synchronously
        /// on the caller's thread. Parse failures (InvalidDataException) and other failures are
        /// logged with different messages and then rethrown to the processor.
        /// </summary>
        private async Task EventHandler(ServiceEventNotification notification)
        {
            try
            {
                await Task.FromResult(false);

                ProcessEventInternalAsync(notification);
            }
            catch (InvalidDataException ex)
            {
                var message = $"Error parsing the service notification event in {SourceName}.";
                EventLogLogger.LogError(SourceName, message, ex);
                throw;
            }
            catch (Exception ex)
            {
                var message = $"Error processing a {SourceName} event.";
                EventLogLogger.LogError(SourceName, message, ex);
                throw;
            }
        }

        private void ProcessEventInternalAsync(ServiceEventNotification notification)
        {
            // Both the event header and the notification body are required; a missing one is
            // reported as InvalidDataException, and EventHandler logs that as a parse error.
            if (notification?.Event == null || notification?.EventNotification == null)
            {
                throw new InvalidDataException("ServiceEventNotification should not be null.");
            }

            // Only tenant management and CSP provider sources are handled; any other source
            // throws.
            switch (notification.Event.Source)
            {
                case EventSource.TenantManagement:
                    ProcessTenantManagementEventsAsync(notification);
                    break;

                case EventSource.CspProvider:
                    ProcessCspProviderEvents(notification);
                    break;

                default:
                    throw new InvalidOperationException(
                        $"Exception while processing Service Notification event. Invalid Event Source: {notification.Event.Source}.");
            }
        }

        private void ProcessTenantManagementEventsAsync(ServiceEventNotification notification)
        {
            var entityType = notification.Event.EntityType;

            switch (entityType)
            {
                // Both subscription kinds from tenant management share one handler;
                // CspSubscription from the CSP provider source goes to a different path.
                case EventEntityType.Subscription:
                case EventEntityType.CspSubscription:
                    ProcessSubscriptionEvent(notification);
                    break;

                default:
                    throw new InvalidOperationException($"Exception while processing TenantManagementEvents. Invalid Entity Type: {notification.Event.EntityType}.");
            }
        }

        private void ProcessSubscriptionEvent(ServiceEventNotification notification)
        {
            // OperationType is the Trisul events enum through the alias in the usings, not the one
            // in Provisioning.DataContracts.
            var operationType = notification.Event.OperationType;
            switch (operationType)
            {
                // Create and Update both go through the add path, which runs the quota checks only
                // when the subscription is not already stored.
                case OperationType.Create:
                case OperationType.Update:
                    var subscriptionData = MapToWapSubscription(notification);
                    AddOrUpdateSubscription(subscriptionData);
                    break;

                case OperationType.Delete:
                    // The event's EntityId is used directly as the subscription id; no payload is
                    // parsed for deletes.
                    DeleteSubscription(notification.Event.EntityId);
                    break;

                // Resume and None are accepted and do nothing, so they are not reported as
                // failures.
                case OperationType.Resume:
                case OperationType.None:
                    break;

                default:
                    throw new InvalidOperationException($"Exception while processing subscription event notification '{notification.EventNotification?.EventNotificationId}'.");
            }
        }

        /// <summary>
        /// Every step runs inside one repository scope, and any exception is wrapped with the
        /// subscription id and reaches EventHandler's general catch.
        /// </summary>
        private void AddOrUpdateSubscription(Subscription subscriptionInfo)
        {
            try
            {
                using (var repository = _repositoryFactory.Create())
                {
                    // Quota checks run only for a subscription not yet stored, and they run before
                    // anything is written.
                    if (repository.GetSubscriptionData(subscriptionInfo.SubscriptionId) == null)
                    {
                        // Check subscription count if the subscription is not available in the VConnect.
                        VConnectLicenseManager.CheckMaxActiveSubscriptionCountQuota(repository.GetActiveSubscriptionsCount() + 1);

                        // Check active user count if the user is not present in the VConnect database.
                        var activeUsers = repository.GetActiveUsers();
                        // An admin who is already active adds no new user, so the user quota is
                        // checked only for a new admin.
                        if (!activeUsers.Contains(subscriptionInfo.AdminId))
                        {
                            VConnectLicenseManager.CheckMaxActiveUserCountQuota(activeUsers.Count + 1);
                        }
                    }

                    var subscriptionsRepository = new SubscriptionsRepository(repository);
                    subscriptionsRepository.AddSubscription(subscriptionInfo);

                    // The default resource group's Id is read without a null check; if the lookup
                    // returns null, the exception is wrapped by the catch below.
                    var resourceGroup = repository.GetDefaultResourceGroup(subscriptionInfo.SubscriptionId);
                    // ExistingIdentity is null, so CreateUpdateResourceGroupRole takes the plain
                    // add branch and never replaces an assignment.
                    var input = new ResourceGroupUserRoleInput
                    {
                        RoleName = RoleInfo.OwnerRole,
                        UserIdentity = subscriptionInfo.AdminId,
                        IdentityType = IdentityType.User,
                        ExistingIdentity = null,
                        ExistingIdentityType = IdentityType.User,
                        ResourceGroupSubscriptionId = subscriptionInfo.SubscriptionId,
                        ResourceGroupId = resourceGroup.Id
                    };

                    CreateUpdateResourceGroupRole(input);
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Exception while creating subscription: {subscriptionInfo.SubscriptionId}.", ex);
            }
        }

        private void UpdateSubscription(Subscription subscriptionData)
        {
            try
            {
                using (var repository = _repositoryFactory.Create())
                {
                    // Check subscription count if the subscription is not available in the VConnect.
                    var subscriptionExists = repository.Subscriptions.Any(s => s.SubscriptionId == subscriptionData.SubscriptionId);
                    if (!subscriptionExists)
                    {
                        VConnectLicenseManager.CheckMaxActiveSubscriptionCountQuota(repository.GetActiveSubscriptionsCount() + 1);

                        // Check active user count if the user is not present in the VConnect database.
                        var activeUsers = repository.GetActiveUsers();
                        if (!activeUsers.Contains(subscriptionData.AdminId))
                        {
                            VConnectLicenseManager.CheckMaxActiveUserCountQuota(activeUsers.Count + 1);
                        }
                    }

                    var subscriptionsRepository = new SubscriptionsRepository(repository);
                    subscriptionsRepository.UpdateSubscription(subscriptionData);
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Exception while updating subscription: {subscriptionData.SubscriptionId}.", ex);
            }
        }

        /// <summary>
        /// Deletion does no quota or existence checks; any repository failure is wrapped with the
        /// id.
        /// </summary>
        private void DeleteSubscription(string subscriptionId)
        {
            try
            {
                using (var repository = _repositoryFactory.Create())
                {
                    var subscriptionsRepository = new SubscriptionsRepository(repository);
                    subscriptionsRepository.DeleteSubscription(subscriptionId);
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Exception while deleting subscription: {subscriptionId}.", ex);
            }
        }

        /// <summary>
        /// The payload must be a JSON array with exactly one subscription event. "[]" fails the
        /// null check and a two-item array fails the count check. Every failure, including bad JSON
        /// or a null result, becomes InvalidDataException carrying the raw payload.
        /// </summary>
        private static Subscription MapToWapSubscription(ServiceEventNotification notification)
        {
            var entity = notification.EventNotification.NotificationPayLoad;

            try
            {
                // Stays an empty list when the event carries no quota JSON, so QuotaSettings is
                // never null on this path.
                var serviceQuotaSettings = new List<QuotaSetting>();

                var subscriptionEvents = JsonConvert.DeserializeObject<List<LanvitorSubscriptionEvent>>(entity);
                var eventData = subscriptionEvents.FirstOrDefault();

                if (eventData == null)
                {
                    throw new Exception("Subscription information should not be null.");
                }
                if (subscriptionEvents.Count > 1)
                {
                    throw new Exception("More than one subscription information found.");
                }
                if (eventData.ServiceQuotaSettingsJson != null)
                {
                    serviceQuotaSettings = JsonConvert.DeserializeObject<List<QuotaSetting>>(eventData.ServiceQuotaSettingsJson);
                }

                var subscriptionInfo = new Subscription
                {
                    SubscriptionId = eventData.Id.ToString(),
                    AdminId = eventData.CreatedByUserId,
                    SubscriptionName = eventData.SubscriptionName,
                    QuotaSettings = serviceQuotaSettings
                };

                return subscriptionInfo;
            }
            catch (Exception ex)
            {
                throw new InvalidDataException(
                    $"Error while mapping Lanvitor subscription to VConnect subscription.\n\nEntity: {entity}.", ex);
            }
        }

        /// <summary>
        /// Makes sure the role row and the identity row exist, saving each new one at once, and
        /// then links them on the resource group. A lookup that finds the identity already holding
        /// this role on the group ends the method with no further writes.
        /// </summary>
        private void CreateUpdateResourceGroupRole(ResourceGroupUserRoleInput input)
        {
            using (var dataContext = GetDataContext())
            {
                var role = dataContext.Roles.FirstOrDefault(r => r.Name == input.RoleName);
                if (role == null)
                {
                    // A missing role is created on first use, with its description set to the role
                    // name plus " Role".
                    var newRole = new SelbeLix.WAP.VConnect.Persistence.Sql.Data.Roles.RoleData
                    {
                        Name = input.RoleName,
                        Description = input.RoleName + " Role"
                    };

                    role = dataContext.Roles.Add(newRole);
                    dataContext.SaveChanges();
                }

                var identity = dataContext.GetUserIdentity(input.UserIdentity, input.IdentityType);
                if (identity == null)
                {
                    var newIdentity = new SelbeLix.WAP.VConnect.Persistence.Sql.Data.Roles.UserIdentity
                    {
                        Identity = input.UserIdentity,
                        IdentityType = input.IdentityType
                    };

                    // A newly created identity cannot hold any role yet, so the duplicate check in
                    // the else branch is needed only for an identity that was found.
                    identity = dataContext.Identities.Add(newIdentity);
                    dataContext.SaveChanges();
                }
                else
                {
                    var preUserExist = dataContext.GetResourceGroupRole(input.ResourceGroupId, identity, input.RoleName);
                    if (preUserExist != null)
                    {
                        return;
                    }
                }

                if (string.IsNullOrEmpty(input.ExistingIdentity))
                {
                    dataContext.AddResourceGroupRole(input.ResourceGroupId, identity, role);
                }
                else
                {
                    // Replacement path: it finds the previous assignment by its identity and role,
                    // and swaps it only when the role or the identity differs.
                    var preExistingIdentityData = dataContext.GetUserIdentity(input.ExistingIdentity, input.ExistingIdentityType);
                    var preExistingResourceGroupRole = dataContext.GetResourceGroupRole(input.ResourceGroupId, preExistingIdentityData, input.ExistingRoleName);

                    if (preExistingResourceGroupRole.RoleId != role.Id || preExistingResourceGroupRole.Identity.Id != identity.Id)
                    {
                        dataContext.ResourceGroupRoles.Remove(preExistingResourceGroupRole);
                        dataContext.AddResourceGroupRole(input.ResourceGroupId, identity, role);
                    }
                }

                // Persists the added or swapped assignment; when nothing changed, this save has no
                // pending changes.
                dataContext.SaveChanges();
            }
        }

        private void ProcessCspProviderEvents(ServiceEventNotification notification)
        {
            var entityType = notification.Event.EntityType;

            // From the CSP provider source, only the CspSubscription entity type is accepted;
            // anything else throws.
            if (entityType == EventEntityType.CspSubscription)
            {
                ProcessCspSubscriptionConnectionEvent(notification);
                return;
            }

            throw new InvalidOperationException("Unsupported Hybr Service Catalog event type found.");
        }

        private void ProcessCspSubscriptionConnectionEvent(ServiceEventNotification notification)
        {
            var operationType = notification.Event.OperationType;

            // Only Create is supported; every other operation throws and is logged by
            // EventHandler.
            if (operationType == OperationType.Create)
            {
                CreateCspSubscriptionConnection(notification);
                return;
            }

            throw new InvalidOperationException("Unsupported Csp Provider operation found.");
        }

        /// <summary>
        /// With no matching local CSP connection, the event finishes without error and no
        /// deployment is recorded.
        /// </summary>
        private void CreateCspSubscriptionConnection(ServiceEventNotification notification)
        {
            using (var repositoyory = _repositoryFactory.Create())
            {
                var platformData = repositoyory.PlatformConnections.FirstOrDefault(cc => (int)cc.ConnectionType == (int)ConnectionTypeEnum.CspSubscription && cc.ConnectionName == "LocalConnectionForCsp"); // We use local connection when deployin a subscription to any remote connection. We know that there would be always one local connection so we can directly go with it.

                if (platformData != null)
                {
                    // The payload is read as a single template object, unlike the array that the
                    // subscription path expects.
                    var CspSubscriptionCrudTemplate = JsonConvert.DeserializeObject<CspSubscriptionCrudTemplate>(
                        notification.EventNotification.NotificationPayLoad);

                    // Rebuilds the template so that it carries the local platform connection's id
                    // and type string, and copies every other field from the payload.
                    var cspData = new CspSubscriptionCrudTemplate(
                        platformData.ConnectionId,
                        platformData.ConnectionTypeString,
                        CspSubscriptionCrudTemplate.CspSubscriptionOperation,
                        CspSubscriptionCrudTemplate.TemplatesSubLookupPath,
                        CspSubscriptionCrudTemplate.OperationTemplateFileName
                    )
                    {
                        SubscriptionId = CspSubscriptionCrudTemplate.SubscriptionId,
                        CspSubscriptionOperation = CspSubscriptionCrudTemplate.CspSubscriptionOperation,
                        CspCustomerSubscriptionId = CspSubscriptionCrudTemplate.CspCustomerSubscriptionId,
                        CspOfferId = CspSubscriptionCrudTemplate.CspOfferId,
                        CspCustomerTenantId = CspSubscriptionCrudTemplate.CspCustomerTenantId,
                        CspAdminUserName = CspSubscriptionCrudTemplate.CspAdminUserName,
                        CspAdminPassword = CspSubscriptionCrudTemplate.CspAdminPassword,
                        Admin = CspSubscriptionCrudTemplate.Admin,
                        IsAzureSubscription = CspSubscriptionCrudTemplate.IsAzureSubscription,
                        AzureConnectApplicationPassword = CspSubscriptionCrudTemplate.AzureConnectApplicationPassword,
                        AzureConnectApplicationIdUrl = CspSubscriptionCrudTemplate.AzureConnectApplicationIdUrl,
                        AzureConnectApplicationHomePageUrl = CspSubscriptionCrudTemplate.AzureConnectApplicationHomePageUrl,
                        AzureConnectApplicationName = CspSubscriptionCrudTemplate.AzureConnectApplicationName,
                    };

                    var deployment = new DeploymentData(cspData.GetDeploymentData());
                    ((IOperationsDBContext)repositoyory).Deployments.Add(deployment);
                    repositoyory.SaveChanges();
                }
            }
        }
    }
}
