using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups
{
    public class BackupScheduleInfo
    {
    }

    public class BackupRestorePointInfo
    {
    }
}
