namespace SelbeLix.WAP.VConnect.DataContracts.Announcement
{
    /// <summary>
    /// What the licensing server is told when asked for announcements: this machine, its licence
    /// and product, and the newest version it knows of.
    /// </summary>
    public class AnnouncementInfoIn
    {
        public string MachineId { get; set; }

        public string LicenseId { get; set; }

        public string ProductId { get; set; }

        public string AvailableLatestVersion { get; set; }
    }

    /// <summary>
    /// The announcement request as the encoded text the licensing server takes.
    /// </summary>
    public class GetAnnouncementInputText
    {
        public string AnnouncementInputText { get; set; }
    }
}
