/*
 * Holds the single restore target path reported before a machine restore.
 */
namespace SelbeLix.WAP.VConnect.Api.Backups.Objects
{
    public class SCVMMBeforeVMRestoreDetails
    {
        public string RestoreToPath { get; set; }
    }
}
