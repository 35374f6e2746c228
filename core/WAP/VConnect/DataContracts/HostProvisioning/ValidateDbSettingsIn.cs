/*
 * Carries the server, database and user name of a database to validate; it has no password field.
 */
namespace SelbeLix.WAP.VConnect.DataContracts.HostProvisioning
{
    public class ValidateDbSettingsIn
    {
        public string ServerName { get; set; }

        public string DatabaseName { get; set; }

        public string UserName { get; set; }
    }
}
