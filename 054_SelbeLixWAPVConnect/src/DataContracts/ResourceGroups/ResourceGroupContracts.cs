using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.ResourceGroups
{
    public class CreateUpdateResourceGroupInput
    {
    }

    public class CreateResourceGroupRoleOptions
    {
    }

    public class ResourceGroupMetrics
    {
    }
}
