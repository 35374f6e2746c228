using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.Backups
{
    /// <summary>
    /// A Commvault entity reference (client, instance, backup set, subclient), as Commvault's
    /// REST answers carry it.
    /// </summary>
    public class CommvaultEntity
    {
        public int ClientId { get; set; }
        public string ClientName { get; set; }
        public int ApplicationId { get; set; }
        public string AppName { get; set; }
        public int InstanceId { get; set; }
        public string InstanceName { get; set; }
        public int BackupsetId { get; set; }
        public string BackupsetName { get; set; }
        public int SubClientId { get; set; }
        public string SubClientName { get; set; }
    }

    /// <summary>
    /// The reply part of a Commvault request: its error code and message.
    /// </summary>
    public class CommvaultResponse
    {
        public int ErrorCode { get; set; }
        public string ErrorString { get; set; }
        public string ErrorMessage { get; set; }
        public CommvaultEntity Entity { get; set; }
    }

    /// <summary>
    /// How often a Commvault schedule runs.
    /// </summary>
    public enum CommvaultBackupTypeEnum
    {
        OneTime,
        Daily,
        Weekly,
        Monthly
    }

    /// <summary>
    /// A virtual machine in a Commvault subclient's content.
    /// </summary>
    public class CommvaultChild
    {
    }
}
