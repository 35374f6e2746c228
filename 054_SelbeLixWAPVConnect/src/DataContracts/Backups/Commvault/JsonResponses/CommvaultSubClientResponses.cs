using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses
{
    /// <summary>
    /// Commvault's answer to a subclient lookup.
    /// </summary>
    public class CommvaultGetSubClientResponse
    {
        public List<CommvaultSubClientProperties> SubClientProperties { get; set; }
    }

    /// <summary>
    /// Commvault's list of subclients.
    /// </summary>
    public class CommvaultListSubClientResponse
    {
        public List<CommvaultSubClientProperties> SubClientProperties { get; set; }
    }

    /// <summary>
    /// Commvault's answer to a subclient creation: the new subclient's entity.
    /// </summary>
    public class CommvaultCreateSubClientResponse
    {
        public CommvaultResponse Response { get; set; }
    }

    /// <summary>
    /// Commvault's answer to a subclient update.
    /// </summary>
    public class CommvaultUpdateSubClientResponse
    {
        public List<CommvaultResponse> Response { get; set; }
    }

    /// <summary>
    /// Commvault's answer to a subclient deletion.
    /// </summary>
    public class CommvaultDeleteSubClientResponse
    {
        public List<CommvaultResponse> Response { get; set; }
    }

    /// <summary>
    /// A subclient: its entity, owner state and common properties.
    /// </summary>
    public class CommvaultSubClientProperties
    {
        public CommvaultEntity SubClientEntity { get; set; }
        public CommvaultSubClientCommonProp CommonProperties { get; set; }
        public string OwnerUserState { get; set; }
    }

    /// <summary>
    /// A subclient's common properties: whether backup is on and when it runs next.
    /// </summary>
    public class CommvaultSubClientCommonProp
    {
        public bool EnableBackup { get; set; }
        public long NextBackupTime { get; set; }
    }
}
