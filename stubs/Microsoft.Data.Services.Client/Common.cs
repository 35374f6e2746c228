// Stands in for WCF Data Services 5 (Microsoft.Data.Services.Client), System.Data.Services.Common:
// the protocol versions and the entity attributes the generated SPF/VMM proxies carry.
using System;

namespace System.Data.Services.Common
{
    public enum DataServiceProtocolVersion
    {
        V1,
        V2,
        V3
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class EntitySetAttribute : Attribute
    {
        public EntitySetAttribute(string entitySet)
        {
            EntitySet = entitySet;
        }

        public string EntitySet { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class DataServiceKeyAttribute : Attribute
    {
        public DataServiceKeyAttribute(string keyName) : this(new[] { keyName })
        {
        }

        public DataServiceKeyAttribute(params string[] keyNames)
        {
            KeyNames = keyNames;
        }

        public string[] KeyNames { get; private set; }
    }
}
