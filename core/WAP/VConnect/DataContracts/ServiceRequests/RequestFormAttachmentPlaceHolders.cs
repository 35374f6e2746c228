namespace SelbeLix.WAP.VConnect.DataContracts.ServiceRequests
{
    /// <summary>Names of the request form fields a service request fills for its form and attachment.</summary>
    public static class RequestFormAttachmentPlaceHolders
    {
        public const string Description = "Description";
    }
}
