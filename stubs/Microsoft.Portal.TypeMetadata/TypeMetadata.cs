// Stands in for the Azure portal SDK's Microsoft.Portal.TypeMetadata: the attributes that mark the
// C# data models of a portal extension (the portal generates its TypeScript metadata from them).
using System;

namespace Microsoft.Portal.TypeMetadata
{
    /// <summary>Marks a class as a portal data model, with the module name the portal files it under.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false)]
    public sealed class TypeMetadataModelAttribute : Attribute
    {
        public TypeMetadataModelAttribute(Type type, string moduleName, bool isDefaultType = false)
        {
            Type = type;
            ModuleName = moduleName;
            IsDefaultType = isDefaultType;
        }

        public Type Type { get; }
        public string ModuleName { get; }
        public bool IsDefaultType { get; }
    }

    /// <summary>Leaves a property out of the portal's type metadata.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class IgnoreAttribute : Attribute
    {
    }

    /// <summary>Marks a data model as an entity type of the portal's data cache.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class EntityTypeAttribute : Attribute
    {
    }
}
