using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses
{
    public class CommvaultGetSubClientResponse
    {
    }

    public class CommvaultListSubClientResponse
    {
    }

    public class CommvaultGetSchedulesResponse
    {
    }

    public class CommvaultCreateSubClientResponse
    {
    }

    public class CommvaultUpdateSubClientResponse
    {
    }

    public class CommvaultDeleteSubClientResponse
    {
    }

    public class CommvaultBrowseJob
    {
    }

    public class CommvaultSubClientProperties
    {
    }

    public class CommvaultSubClientCommonProp
    {
    }
}
