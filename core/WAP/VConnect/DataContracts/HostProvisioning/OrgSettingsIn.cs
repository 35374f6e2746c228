/*
 * Input shapes for organization settings: API key, secret and database connection string, plus an
 * update variant that also carries the previous key and secret.
 */
namespace SelbeLix.WAP.VConnect.DataContracts.HostProvisioning
{
    public class OrgSettingsIn
    {
        public string ApiKey { get; set; }

        public string ApiSecret { get; set; }

        public string VConnectDatabaseConnectionString { get; set; }
    }


    public class UpdateOrgSettingsIn : OrgSettingsIn
    {
        public string OldApiKey { get; set; }

        public string OldApiSecret { get; set; }
    }
}
