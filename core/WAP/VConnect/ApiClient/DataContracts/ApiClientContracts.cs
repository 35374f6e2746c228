using System;
using System.Collections.Generic;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    /// <summary>
    /// An Azure virtual network to create or update: its address space and its subnet.
    /// </summary>
    public class AzureNetworkInput : NetworkInput
    {
        public string AddressSpace { get; set; }
        public string SubnetName { get; set; }
        public string Subnets { get; set; }
        public string WAPSubscriptionId { get; set; }
        public string WAPUserId { get; set; }
    }

    /// <summary>
    /// An SPF (VMM) virtual network to create or update on a logical network.
    /// </summary>
    public class SpfNetworkInput : NetworkInput
    {
        public string Description { get; set; }
        public string NetworkGuid { get; set; }
        public string LogicalNetworkId { get; set; }
        public string SubnetMask { get; set; }
        public string StartingIP { get; set; }
        public int NumIps { get; set; }
        public List<SpfVirtualSubnet> SpfSubnets { get; set; }
    }

    /// <summary>
    /// An Azure virtual network as listed to the portals.
    /// </summary>
    public class AzureVirtualNetworkOut : VirtualNetworkOut
    {
        public long ResourceConfigId { get; set; }
        public string AddressSpace { get; set; }
        public string SubnetName { get; set; }
        public string Subnets { get; set; }

        public AzureVirtualNetworkOut()
        {
        }

        /// <summary>
        /// Maps the stored resource config, then its custom properties.
        /// </summary>
        public AzureVirtualNetworkOut(IResourceConfigData data)
        {
            DataMapper.Map(data, this);
            DataMapper.FillProperties(this, data.GetCustomProperties(false));
        }
    }

    /// <summary>
    /// An AWS connection as listed to the portals (the secret key is not returned).
    /// </summary>
    public class AwsConnectionOut : PlatformConnectionImplBase
    {
        public string AwsAccessKeyId { get; set; }
        public string RegionName { get; set; }
        public string VpcId { get; set; }
        public string SubnetId { get; set; }

        public override ConnectionTypeEnum ConnectionType { get { return ConnectionTypeEnum.Aws; } set { } }

        public AwsConnectionOut()
        {
        }

        public AwsConnectionOut(IConnectionData data)
        {
            DataMapper.Map(data, this);
            DataMapper.FillProperties(this, data.GetCustomProperties(data.IsEncrypted, "PlatformConnectionsProtectKey"));
        }
    }

    /// <summary>
    /// A SQL Server connection as listed to the portals (the password is not returned).
    /// </summary>
    public class SqlServerConnectionOut : PlatformConnectionImplBase
    {
        public string SqlServerName { get; set; }
        public string UserName { get; set; }

        public override ConnectionTypeEnum ConnectionType { get { return ConnectionTypeEnum.SqlServer; } set { } }

        public SqlServerConnectionOut()
        {
        }

        public SqlServerConnectionOut(IConnectionData data)
        {
            DataMapper.Map(data, this);
            DataMapper.FillProperties(this, data.GetCustomProperties(data.IsEncrypted, "PlatformConnectionsProtectKey"));
        }
    }

    /// <summary>
    /// A Data Domain connection as listed to the portals (the password is not returned).
    /// A connection scoped to one tenant subscription is a tenant connection.
    /// </summary>
    public class DataDomainConnectionOut : PlatformConnectionImplBase
    {
        public string ServerUrl { get; set; }
        public string UserName { get; set; }

        public bool IsTenantConnection { get { return Scope == ConnectionScope.TenantSubscription; } }

        public override ConnectionTypeEnum ConnectionType { get { return ConnectionTypeEnum.DataDomain; } set { } }

        public DataDomainConnectionOut()
        {
        }

        public DataDomainConnectionOut(IConnectionData data)
        {
            DataMapper.Map(data, this);
            DataMapper.FillProperties(this, data.GetCustomProperties(data.IsEncrypted, "PlatformConnectionsProtectKey"));
        }
    }

    /// <summary>
    /// The values a parameter's data-source script produced, or why it failed.
    /// </summary>
    public class ParameterRemoteSourceOut
    {
        public string ParameterName { get; set; }
        public string DefaultValue { get; set; }
        public List<OptionValue> OptionValues { get; set; }
        public bool IsSuccess { get; set; }
        public string Message { get; set; }

        public ParameterRemoteSourceOut()
        {
        }

        public ParameterRemoteSourceOut(string parameterName, string defaultValue, List<OptionValue> optionValues, bool isSuccess, string message)
        {
            ParameterName = parameterName;
            DefaultValue = defaultValue;
            OptionValues = optionValues;
            IsSuccess = isSuccess;
            Message = message;
        }
    }

    /// <summary>
    /// A subscription's connection as returned by the tenant API.
    /// </summary>
    public class SubscriptionConnectionInfoOut : SubscriptionConnectionInfo
    {
    }

    /// <summary>
    /// Hints a parameter script declares (imported statically by the parameter scripts helper).
    /// </summary>
    public static class ParameterDeclareHint
    {
    }

    /// <summary>
    /// A subscription to add, with the names of the quotas it gets.
    /// </summary>
    public class SubscriptionInput
    {
        public SelbeLix.ApiClient.DataContracts.Subscription Subscription { get; set; }
        public string[] QuotaNames { get; set; }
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
