using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.OpenStack
{
    public class Domain
    {
    }

    public class OpenStackConnectionOut
    {
    }
}
