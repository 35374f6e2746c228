/*
 * Describes a notification: the parent resource type, the operation, an event type or custom type
 * string, the entity and resource as JSON text, and a creation time.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.Lanvitor
{
    public class TrisulNotificationEvent
    {
        public ResourceTypeEnum ParentResourceType { get; set; }

        public OperationType OperationType { get; set; }

        public EventTypeEnum EventType { get; set; }

        public string CustomEventType { get; set; }

        public string EntityJson { get; set; }

        public string ResourceJson { get; set; }

        public DateTime EventCreatedTime { get; set; }

        public TrisulNotificationEvent()
        {
            // Stamped in UTC at construction; setting the property afterwards overrides the stamp.
            EventCreatedTime = DateTime.UtcNow;
        }
    }
}
