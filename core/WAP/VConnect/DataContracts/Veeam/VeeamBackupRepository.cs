/*
 * Holds one backup repository name, read and written as JSON "backupRepositoryName".
 */
using Newtonsoft.Json;

namespace SelbeLix.WAP.VConnect.DataContracts.Veeam
{
    public class VeeamBackupRepository
    {
        [JsonProperty("backupRepositoryName")]
        public string BackupRepositoryName { get; set; }
    }
}
