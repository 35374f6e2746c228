// Stands in for Trisul.Org.Cloud.Service.EventProcessor (also published as Lanvitor.Org.Cloud): reads service
// event notifications from a reader and hands each to the caller's handler. No network here: the API and
// Azure-queue readers stand for event sources that have nothing queued, so a run handles no events.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Trisul.Org.Cloud.Contracts.Events;

namespace Trisul.Org.Cloud.Service.EventProcessor
{
    public enum AuthenticationType { None, AzureB2C, Custom }

    public class EventProcessorSettings
    {
        public int ReadBatchSize { get; set; }
        public int MaxPushBackInterval { get; set; }
        public AuthenticationType AuthenticationType { get; set; }
        public string EventEndpointBaseAddress { get; set; }
        public string TrisulApiUsername { get; set; }
        public string TrisulApiPassword { get; set; }
        public string LanvitorApiUsername { get => TrisulApiUsername; set => TrisulApiUsername = value; }
        public string LanvitorApiPassword { get => TrisulApiPassword; set => TrisulApiPassword = value; }
    }

    public interface IEventNotificationReader
    {
        /// <summary>Up to count pending notifications; empty when none are waiting.</summary>
        Task<List<ServiceEventNotification>> ReadAsync(int count);
    }

    /// <summary>Reads the notifications the Trisul API holds for a registered service; the stand-in API holds none.</summary>
    public class TrisulApiEventNotificationReader : IEventNotificationReader
    {
        public TrisulApiEventNotificationReader(EventProcessorSettings settings, string registeredServiceName, string instanceName)
        {
            if (string.IsNullOrEmpty(settings?.EventEndpointBaseAddress)) throw new ArgumentException("EventEndpointBaseAddress is required.");
            if (string.IsNullOrEmpty(settings.TrisulApiUsername) || string.IsNullOrEmpty(settings.TrisulApiPassword)) throw new ArgumentException("API credentials are required.");
        }

        public Task<List<ServiceEventNotification>> ReadAsync(int count) => Task.FromResult(new List<ServiceEventNotification>());
    }

    public class LanvitorApiEventNotificationReader : TrisulApiEventNotificationReader
    {
        public LanvitorApiEventNotificationReader(EventProcessorSettings settings, string registeredServiceName, string instanceName)
            : base(settings, registeredServiceName, instanceName) { }
    }

    /// <summary>Reads the notifications of an Azure storage queue given by its SAS URI; the stand-in queue is empty.</summary>
    public class AzureQueueEventNotificationReader : IEventNotificationReader
    {
        public AzureQueueEventNotificationReader(string queueSasUri)
        {
            if (!Uri.TryCreate(queueSasUri, UriKind.Absolute, out _)) throw new ArgumentException("Invalid queue SAS URI: " + queueSasUri);
        }

        public Task<List<ServiceEventNotification>> ReadAsync(int count) => Task.FromResult(new List<ServiceEventNotification>());
    }

    public class EventNotificationProcessor
    {
        readonly IEventNotificationReader reader;
        readonly Func<ServiceEventNotification, Task> handler;
        readonly EventProcessorSettings settings;

        public EventNotificationProcessor(IEventNotificationReader reader, Func<ServiceEventNotification, Task> handler, EventProcessorSettings settings, string instanceName)
        {
            this.reader = reader ?? throw new ArgumentNullException(nameof(reader));
            this.handler = handler;
            this.settings = settings;
        }

        /// <summary>Handles every pending notification, batch by batch, until the reader has none left.</summary>
        public async Task Start()
        {
            while (true)
            {
                var batch = await reader.ReadAsync(settings?.ReadBatchSize > 0 ? settings.ReadBatchSize : 20);
                if (batch == null || batch.Count == 0) return;
                foreach (var n in batch) await handler(n);
            }
        }
    }
}
