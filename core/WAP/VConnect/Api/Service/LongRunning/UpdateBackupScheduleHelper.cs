/*
 * Carries state into the Commvault update paths: the subclient ids a schedule covers, info for
 * subclients still to be created, and the flag passed to schedule deletion. The constructor starts
 * both lists empty, not null.
 */
using SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.Api.Service.LongRunning
{
    public class UpdateBackupScheduleHelper
    {
        private List<string> _subClientIds;
        private List<NewSubClientsInfo> _newSubClientsInfo;
        private bool _isDeleteSchedule;

        public UpdateBackupScheduleHelper()
        {
            SubClientIds = new List<string>();
            NewSubClientsInfoList = new List<NewSubClientsInfo>();
        }
        public List<string> SubClientIds { get => _subClientIds; set => _subClientIds = value; }
        public List<NewSubClientsInfo> NewSubClientsInfoList { get => _newSubClientsInfo; set => _newSubClientsInfo = value; }
        public bool IsDeleteSchedule { get => _isDeleteSchedule; set => _isDeleteSchedule = value; }

    }
}
