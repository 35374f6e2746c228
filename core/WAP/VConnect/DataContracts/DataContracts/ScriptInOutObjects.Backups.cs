using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.DataContracts.DataContracts
{
    /// <summary>
    /// List of virtual machines and folders for a backup job
    /// </summary>
    public class BackupJobVMList :IPowershellSerializable
    {
        /// <summary>
        /// The list is created here so that scripts and callers can add to it without a null check.
        /// </summary>
        public BackupJobVMList()
        {
            VMList = new List<VMListInfo>();
        }

        public List<VMListInfo> VMList { get; set; }
    }

    /// <summary>
    /// Virtual machine name, Location and whether it is folder
    /// </summary>
    public class VMListInfo : IPowershellSerializable
    {
        public List<string> VMNames { get; set; }
        public string LocationName { get; set; }
        /// <summary>
        /// When IsFolder is true, LocationName refers to a folder rather than to a single VM
        /// location.
        /// </summary>
        public bool IsFolder { get; set; }
    }
}
