using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.ServiceRequests
{
    public class ServiceRequestInput
    {
    }

    public class CreateServiceRequestResult
    {
    }

    public class ServiceRequestTenantParamsInput
    {
    }

    public class ServiceRequestsCount
    {
    }
}
