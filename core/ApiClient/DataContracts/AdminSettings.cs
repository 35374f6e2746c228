namespace SelbeLix.ApiClient.DataContracts
{
    /// <summary>
    /// The admin settings that AdminSettingsController serves and SelbeLixAdminClient reads and updates.
    /// </summary>
    public class AdminSettings
    {
        public string EndpointAddress { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }
    }
}
