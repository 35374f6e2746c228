using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.Common
{
    /// <summary>
    /// Keys the VM template definitions controller reads and writes: the custom property names of
    /// VConnectConstants and CustomPropertyConstants, and the text that marks Azure definitions.
    /// </summary>
    public static class VConnectKeys
    {
        public const string Azure = "azure";
        public const string TotalHardDiskSizeGB = VConnectConstants.CustomProperties.TotalHardDiskSizeGB;
        public const string SourceTemplateId = VConnectConstants.CustomProperties.SourceTemplateId;
        public const string Status = VConnectConstants.CustomProperties.IsVMTemplatePublishedToGallery;
        public const string PublishedName = VConnectConstants.CustomProperties.PublishedName;
        public const string UsedTemplateIDs = CustomPropertyConstants.VirtualMachineTemplateIds;
    }
}
