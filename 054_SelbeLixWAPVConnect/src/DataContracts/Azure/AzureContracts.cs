using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.Azure
{
    public class ArmTemplateBasicInfo
    {
    }

    public class ArmTemplateInput
    {
    }

    public class ArmTemplateOut
    {
    }

    public class CloneRepoArmTemplateInput
    {
    }

    public class AzureResource
    {
    }

    public class AzureResourceIn
    {
    }

    public class AzureResourceOut
    {
    }

    public class AzureNetwork
    {
    }

    public class AzureSqlServer
    {
    }

    public class AzureVMOSImage
    {
    }

    public class AzureVirtualMachineImage
    {
    }

    public class AzureVmImageResource
    {
    }
}
