/*
 * PowerShell-serializable list of VMs to migrate, grouped by resource pool name, with a flag on
 * each group for migrating to folder and resource pool.
 */
using SelbeLix.WAP.Common.PowerShell;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.DataContracts
{
    public class VMListToMigrate : IPowershellSerializable
    {
        public List<VMDetails> VMDetailsList { get; set; }
        public VMListToMigrate()
        {
            VMDetailsList = new List<VMDetails>();
        }
    }

    public class VMDetails : IPowershellSerializable
    {
        public string ResourcePoolName { get; set; }
        /// <summary>
        /// VMList is not initialized and stays null until set, unlike VMDetailsList.
        /// </summary>
        public List<string> VMList { get; set; }
        public bool IsMigrateToFolderAndRP { get; set; }
    }
}
