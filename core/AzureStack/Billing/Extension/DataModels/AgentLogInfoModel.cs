/*
 * Portal model for one agent log entry. It holds the component, the source computer, the level as
 * both an enum and a string, the message, and a timestamp. Every assignment to the timestamp
 * passes through ConsiderAsUtcTime before it is stored.
 */
using SelbeLix.WAP.Billing.Common;
using Microsoft.Portal.TypeMetadata;
using System;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(AgentLogInfoModel),
    "BillingExtension.DataModels")]
    public sealed class AgentLogInfoModel
    {
        public string ComponentId { get; set; }
        public string ComputerName { get; set; }
        public long Id { get; set; }
        public LogLevel LogLevel { get; set; }
        public string LogLevelString { get; set; }
        public string Message { get; set; }

        private DateTime _timeStamp;
        public DateTime Timestamp
        {
            get { return _timeStamp; }
            set { _timeStamp = value.ConsiderAsUtcTime(); }
        }

        public AgentLogInfoModel()
        {
            // Defaults the timestamp to the current UTC time so an unset entry still has a value;
            // the default also goes through the normalizing setter.
            Timestamp = DateTime.UtcNow;
        }
    }
}
