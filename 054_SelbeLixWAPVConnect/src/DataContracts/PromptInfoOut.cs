using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    public class PromptInfoOut
    {
    }

    public class DeploymentRequestTemplate
    {
    }
}
