// Stands in for Trisul.Org.Cloud (also published as Lanvitor.Org.Cloud) event contracts: the service event
// notifications that the Trisul/Lanvitor tenant-management and request-management services publish.
namespace Trisul.Org.Cloud.Contracts.Events
{
    public enum EventSource { None, TenantManagement, TenantManagementService, RequestManagementService, CspProvider }

    public enum EventEntityType { None, Subscription, SubscriptionUser, CspSubscription, ServiceOffer }

    public enum OperationType { None, Create, Update, Delete, Resume, CreateAlreadyExists, UpdateNotFound, Unprocessed }

    /// <summary>What happened: source, entity and operation.</summary>
    public class Event
    {
        public string EventId { get; set; }
        public EventSource Source { get; set; }
        public EventEntityType EntityType { get; set; }
        public string EntityId { get; set; }
        public OperationType OperationType { get; set; }
        public string EventPayLoad { get; set; }
    }

    /// <summary>The notification delivering an event to one registered service.</summary>
    public class EventNotification
    {
        public string EventNotificationId { get; set; }
        public string NotificationPayLoad { get; set; }
    }

    public class ServiceEventNotification
    {
        public Event Event { get; set; }
        public EventNotification EventNotification { get; set; }
    }
}

// Root contracts namespace, named in a using directive whose members the project does not call.
namespace Trisul.Org.Cloud.Contracts { internal class NamespaceMarker { } }
