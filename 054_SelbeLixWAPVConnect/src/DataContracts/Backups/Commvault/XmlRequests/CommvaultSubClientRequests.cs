using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.XmlRequests
{
    public class AppCreateBackupset
    {
    }

    public class AppCreateSubClientRequest
    {
    }

    public class AppUpdateSubClientRequest
    {
    }

    public class CommvaultUpdateSubClientPropertiesXmlReq
    {
    }

    public class CommvaultCreateTaskXmlReq
    {
    }

    public class CommvaultPutVMContent
    {
    }
}
