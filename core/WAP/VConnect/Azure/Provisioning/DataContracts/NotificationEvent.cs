/*
 * Data contract for a notification: resource, operation and event kinds, a free-form custom type,
 * and the entity and resource payloads as JSON strings.
 */
using System;

namespace SelbeLix.WAP.VConnect.Azure.Provisioning.DataContracts
{
    public class NotificationEvent
    {
        public ResourceTypeEnum ParentResourceType { get; set; }
        public OperationType OperationType { get; set; }
        public EventTypeEnum EventType { get; set; }
        public string CustomEventType { get; set; }
        public string EntityJson { get; set; }
        public string ResourceJson { get; set; }
        public DateTime EventCreatedTime { get; set; }

        /// <summary>
        /// The creation time defaults to UTC now at construction; a caller may overwrite it.
        /// </summary>
        public NotificationEvent()
        {
            EventCreatedTime = DateTime.UtcNow;
        }
    }
}
