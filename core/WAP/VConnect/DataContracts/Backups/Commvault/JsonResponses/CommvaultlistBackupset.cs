/*
 * Json.NET shapes for a Commvault backup set listing, where each BackupsetProperty wraps a backup
 * set entity.
 */
using SelbeLix.WAP.VConnect.Public.Contracts;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses
{
    public class CommvaultListBackupsetResponse
    {
        [JsonProperty("backupsetProperties")]
        public List<BackupsetProperty> BackupsetProperties { get; set; }
    }

    public class BackupsetProperty
    {
        /// <summary>
        /// The C# name CommvaultEntity reads the backupSetEntity key.
        /// </summary>
        [JsonProperty("backupSetEntity")]
        public CommvaultEntity CommvaultEntity { get; set; }
    }
}
