/*
 * Subscription connection info plus backup settings: whether VMware and Hyper-V backups are
 * enabled and which backup connections apply. The data constructor maps the record's fields and
 * fills properties from its custom properties. It then sets ConnectionName from the argument, so
 * the argument wins over any mapped name. Finally it keeps both the custom properties and their
 * raw string.
 */
using System.Collections.Generic;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.Operations.Common;

namespace SelbeLix.WAP.VConnect
{
    public class SubscriptionBackupConnectionInfo : SubscriptionConnectionInfo
    {
        public bool IsVMwareBackupsEnabled { get; set; }
        public bool IsHyperVBackupsEnabled { get; set; }

        public List<ConnectionBasicInfo> BackupConnections { get; set; }

        public SubscriptionBackupConnectionInfo()
        { }

        public SubscriptionBackupConnectionInfo(ISubscriptionConnectionsData data, string connectionName)
            : this()
        {
            DataMapper.Map(data, this);
            DataMapper.FillProperties(this, data.GetCustomProperties());
            this.ConnectionName = connectionName;
            this.CustomProperties = data.GetCustomProperties();
            this.CustomPropertiesString = data.CustomPropertiesString;
        }
    }
}
