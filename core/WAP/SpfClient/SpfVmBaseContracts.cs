namespace SelbeLix.Common.VConnect.TenantManagement.Base
{
    /// <summary>
    /// A tenant's machine as the SPF client lists it (a VM or a VM role).
    /// </summary>
    public interface ISpfVmBase
    {
        string Id { get; }
        string Name { get; }
        string DisplayName { get; }
        string Status { get; }
        string Type { get; }
    }
}

namespace SelbeLix.Common.VConnect.WAP.VM
{
    /// <summary>
    /// The kinds of tenant machine: a single VM or a VM role.
    /// </summary>
    public enum VMAssetType
    {
        VM,
        VMRole
    }
}
