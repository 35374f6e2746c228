using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.SystemCenter
{
    public class SpfVirtualMachine
    {
    }

    public class SpfJob
    {
    }

    public class SpfPerformanceData
    {
    }

    public class SpfNetworkSubnetOut
    {
    }

    public class SpfVmCloudConnectionOut
    {
    }

    public class SpfTenant
    {
    }

    public class SpfUserRole
    {
    }

    public class VMCountSummary
    {
    }
}
