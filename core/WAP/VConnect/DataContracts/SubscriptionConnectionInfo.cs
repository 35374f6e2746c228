/*
 * Links a subscription to one platform connection and carries the link's custom properties as a
 * string dictionary. The data constructor maps the stored link and fills typed properties from its
 * custom properties. It then overwrites the name and flags with the caller's values. The get and
 * set helpers work on that same dictionary.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    public class SubscriptionConnectionInfo : ISubscriptionConnectionsData, ISubscriptionConnections
    {
        public int Id { get; set; }
        public string SubscriptionId { get; set; }
        public string ConnectionName { get; set; }
        public int ConnectionId { get; set; }
        public ConnectionTypeEnum ConnectionType { get; set; }

        public string ConnectionTypeString { get; set; }
        public string ComputeInstanceGroup { get; set; }
        public Dictionary<string, string> CustomProperties { get; set; }
        public bool IsEnabledForServiceRequests { get; set; }
        public bool IsExclusiveToTenant { get; set; }
        public bool ConnectionEnabled { get; set; }

        public SubscriptionConnectionInfo()
        {
        }

        public SubscriptionConnectionInfo(int id, string subscriptionId, ConnectionTypeEnum connectionType, string connectionName)
        {
            this.Id = id;
            this.SubscriptionId = subscriptionId;
            this.ConnectionType = connectionType;
            this.ConnectionName = connectionName;
        }

        public SubscriptionConnectionInfo(ISubscriptionConnectionsData data, string connectionName, bool isEnabledForServiceRequests, bool isExclusiveToTenant)
            : this()
        {
            DataMapper.Map<ISubscriptionConnectionsData, SubscriptionConnectionInfo>(data, this);
            // Filling runs before the assignments below, so connectionName and the two flag
            // arguments win over any value it sets.
            DataMapper.FillProperties(this, data.GetCustomProperties());
            this.ConnectionName = connectionName;
            this.CustomProperties = data.GetCustomProperties();
            this.CustomPropertiesString = data.CustomPropertiesString;
            this.IsEnabledForServiceRequests = isEnabledForServiceRequests;
            this.IsExclusiveToTenant = isExclusiveToTenant;
            this.ConnectionEnabled = data.ConnectionEnabled;
        }

        public string CustomPropertiesString { get; set; }

        public void SetCustomProperty(string name, string value, bool isEncrypted = false, string protectPurpose = null)
        {
            // Adds the name or replaces its value. CustomProperties must already be assigned, as
            // the data constructor does, and a null name throws from the dictionary.
            if (CustomProperties.ContainsKey(name))
            {
                CustomProperties[name] = value;
            }
            else
            {
                CustomProperties.Add(name, value);
            }
        }

        public string GetCustomProperty(string name)
        {
            if (CustomProperties.ContainsKey(name))
            {
                // Returns null for a missing name, and callers cannot tell that apart from a
                // stored null value.
                return CustomProperties[name];
            }

            return null;
        }

        public Dictionary<string, string> GetCustomProperties()
        {
            // Returns the live dictionary, so any change the caller makes shows up in this object.
            return CustomProperties;
        }        
    }
}
