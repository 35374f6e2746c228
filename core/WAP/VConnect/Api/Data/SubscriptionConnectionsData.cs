/*
 * Links a subscription to a platform connection in SubscriptionConnections. It copies the
 * connection's name and type and keeps extra input properties as text in the inherited
 * CustomPropertiesString. ConnectionId is a foreign key to PlatformConnectionData and
 * SubscriptionId is one to SubscriptionData. ConnectionEnabled reads through the Connection
 * navigation and returns false whenever Connection is null.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    [Table("SubscriptionConnections")]
    public class SubscriptionConnectionsData : DataWithCustomPropertiesBase, ISubscriptionConnectionsData
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        public int ConnectionId { get; set; }
        public string ConnectionName { get; set; }
        public ConnectionTypeEnum ConnectionType { get; set; }

        [ForeignKey("ConnectionId")]
        public virtual PlatformConnectionData Connection { get; set; }

        public string ConnectionTypeString
        {
            get { return this.ConnectionType.ToString(); }
            set
            {
                ConnectionTypeEnum type;
                // A null or unparseable name leaves ConnectionType unchanged.
                if (value != null && Enum.TryParse(value, out type) && (this.ConnectionType != type))
                {
                    this.ConnectionType = type;
                }
            }
        }

        public string SubscriptionId { get; set; }

        [ForeignKey("SubscriptionId")]
        public virtual SubscriptionData Subscription { get; set; }

        public DateTime CreatedTime { get; set; }
        public DateTime UpdatedTime { get; set; }

        public SubscriptionConnectionsData()
        {
            CreatedTime = DateTime.UtcNow;
            UpdatedTime = DateTime.UtcNow;
        }

        public SubscriptionConnectionsData(ISubscriptionConnections data) : this()
        {
            DataMapper.Map(data, this);

            // Extract input properties and serialize it as JSON and update CustomProperties
            var inputProperties = DataMapper.GetInputProperties(data, typeof(ISubscriptionConnections));
            // Unlike PlatformConnectionData, this stores the input properties as their plain
            // ToString text and does not pass them through DataProtector.
            this.CustomPropertiesString = inputProperties.ToString();
        }

        [NotMapped]
        public Dictionary<string, string> CustomProperties { get; set; }

        [NotMapped]
        public bool ConnectionEnabled => Connection != null && Connection.IsEnabledForProvisioning;
    }
}
