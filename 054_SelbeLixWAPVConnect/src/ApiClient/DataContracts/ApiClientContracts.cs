using System;
using System.Collections.Generic;
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class AzureNetworkInput
    {
    }

    public class SpfNetworkInput
    {
    }

    public class AzureVirtualNetworkOut
    {
    }

    public class DataDomainConnectionOut
    {
    }

    public class ParameterRemoteSourceOut
    {
    }

    public class SubscriptionConnectionInfoOut
    {
    }

    public class ParameterDeclareHint
    {
    }

    public class SubscriptionInput
    {
    }

    public class AwsConnectionOut
    {
    }

    public class SqlServerConnectionOut
    {
    }

    public class ParamSpecInfoOut
    {
    }

    /// <summary>
    /// What a parameter script belongs to: a VM template or a resource command.
    /// </summary>
    public enum ParameterParentType
    {
        VMTemplate,
        ResourceCommand
    }

    /// <summary>
    /// A parameter specification as returned with a VM template: id, name and its definition.
    /// </summary>
    public class ParamSpecOut
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public ParamDef SpecParamDef { get; set; }
    }
}
