using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates
{
    public class CreateResourceTemplateInput
    {
    }

    public class DeployResourceTemplateInput
    {
    }

    public class ResourceTemplateParamsInput
    {
    }
}
