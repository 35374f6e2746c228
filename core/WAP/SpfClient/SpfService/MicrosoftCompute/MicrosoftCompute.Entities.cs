// The MicrosoftCompute (VM roles) OData proxy's entity and complex types that MicrosoftCompute.cs
// lacks, with the properties the SPF client reads.
using System;
using System.Collections.ObjectModel;

namespace SelbeLix.WAP.SpfClient.SpfService.MicrosoftCompute
{
    public class CloudResource
    {
    }

    public class CloudService
    {
    }

    public class VM
    {
    }

    public class VMRole
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string ProvisioningState { get; set; }
        public InstanceView InstanceView { get; set; }
    }

    public class VMRoleResourceDefinition
    {
    }

    public class VMRoleVIP
    {
    }

    public class VMRoleVMDisk
    {
    }

    public class VMRoleVMNic
    {
    }
}
