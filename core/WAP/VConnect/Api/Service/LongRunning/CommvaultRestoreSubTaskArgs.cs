/*
 * Holds the inputs that ConstructRestoreSubTasks reads to build one Commvault restore request: the
 * browsed item and its VM metadata, the subclient, the new VM name, the job time, the commcell and
 * in-place values, and the connection and user details used to resolve credentials.
 */
using SelbeLix.WAP.VConnect.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses;
using SelbeLix.WAP.VConnect.DataContracts.Commvault;

namespace SelbeLix.WAP.VConnect.Api.Service.LongRunning
{
    internal class CommvaultRestoreSubTaskArgs
    {
        public DataResultSet BrowseDataSet { get; set; }

        public CommvaultEntity SubClientEntity { get; set; }

        public string NewVmName { get; set; }

        public string HostName { get; set; }

        public string JobUpdatedTime { get; set; }

        public string CommcellId { get; set; }

        public string InPlaceValue { get; set; }

        public string UserName { get; set; }

        public VMCloudConnectionDetailsIn VMCloudServerInfo { get; set; }
    }
}
