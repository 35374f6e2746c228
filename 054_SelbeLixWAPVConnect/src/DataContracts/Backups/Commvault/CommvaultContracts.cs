using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault
{
    public class NewSubClientsInfo
    {
    }

    public class SubClientPropertiesInfo
    {
    }

    public class CommonProperties
    {
    }

    public class VmContent
    {
    }

    public class Associations
    {
    }

    public class Options
    {
    }

    public class CommvaultBackupUsageDetails
    {
    }

    public class ScheduleTask
    {
    }
}
