using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.Backups
{
    public class CommvaultEntity
    {
    }

    public class CommvaultChild
    {
    }

    public enum CommvaultBackupTypeEnum
    {
    }
}
