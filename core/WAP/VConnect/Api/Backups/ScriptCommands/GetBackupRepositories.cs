/*
 * A backup command that adds no inputs of its own to BackupCommandBase.
 */
namespace SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands
{
    public class GetBackupRepositories : BackupCommandBase
    {
    }
}
