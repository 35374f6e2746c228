/*
 * Backup command carrying one restore point id, stored as given without checks.
 */
namespace SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands
{
    public class GetBackupRestorePoint : BackupCommandBase
    {
        public string RPId { get; set; }

        public GetBackupRestorePoint(string rpId)
        {
            this.RPId = rpId;
        }
    }
}
