using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses
{
    /// <summary>
    /// Commvault's answer to a subclient lookup.
    /// </summary>
    public class CommvaultGetSubClientResponse
    {
        public List<CommvaultSubClientProperties> SubClientProperties { get; set; }

        /// <summary>
        /// Set when the lookup failed; callers report the first one.
        /// </summary>
        public List<CommvaultError> Errors { get; set; }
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

        /// <summary>
        /// Set ("0" on success) with ErrorMesage when Commvault answers with an error instead of a response.
        /// </summary>
        public string ErrorCode { get; set; }
        public string ErrorMesage { get; set; }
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

        /// <summary>
        /// The VMs in the subclient.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("vmContent")]
        public CommvaultSubClientContent Content { get; set; }
    }

    public class CommvaultSubClientContent
    {
        public List<CommvaultSubClientChild> Children { get; set; }
    }

    public class CommvaultSubClientChild
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Id { get; set; }
    }

    public class CommvaultError
    {
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// A subclient's common properties: whether backup is on and when it runs next.
    /// </summary>
    public class CommvaultSubClientCommonProp
    {
        public bool EnableBackup { get; set; }
        public long NextBackupTime { get; set; }
        public long LastBackupTime { get; set; }
        public SubClientStorageDevice StorageDevice { get; set; }
        public CommvaultSubClientSecurity Security { get; set; }
    }

    /// <summary>
    /// Where a subclient's backups go: the storage policy named in its performance mode.
    /// </summary>
    public class SubClientStorageDevice
    {
        public SubClientPerformanceMode PerformanceMode { get; set; }
    }

    public class SubClientPerformanceMode
    {
        public string PerfSPName { get; set; }
    }

    public class CommvaultSubClientSecurity
    {
        public List<string> ClientOwners { get; set; }
    }
}
