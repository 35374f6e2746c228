/*
 * Supplies a fixed list of command names that the constructor fills in. The list is a plain string
 * array, so callers can replace or change it after construction.
 */
namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class DefaultCommands
    {
        public string[] DefaultCommandsList { get; set; }

        public DefaultCommands()
        {
            // Thirteen names are set anew for every instance, so changing one instance's array
            // leaves other instances untouched.
            DefaultCommandsList = new string[]
            {
                "CreateNewVM",
                "ReConfigureVM",
                "VMPowerOps",
                "VMRDPConnect",
                "DeleteVM",
                "Snapshot",
                "MemoryCPUHotAdd",
                "CreateNewResourceTemplate",
                "CreateNewDeploymentRequest",
                "CreateNewNetwork",
                "IsRestoreBackupToOriginalLocation",
                "IsRestoreBackupToNewLocation",
                "CustomCommands"
            };
        }
    }
}
