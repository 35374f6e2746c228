/*
 * Joins a VM config to a tag by id; GetTag returns the tag itself.
 */
namespace SelbeLix.WAP.VConnect.Public.Contracts.Provider
{
    public interface IVMConfigTag
    {
        int VmConfigId { get; set; }

        long TagId { get; set; }

        ITagInfo GetTag();
    }
}
