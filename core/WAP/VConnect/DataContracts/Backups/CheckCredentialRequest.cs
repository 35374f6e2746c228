using System.Xml.Serialization;

// In the namespace that both its callers (CommvaultHelper, CommvaultClient) import.
namespace SelbeLix.WAP.VConnect.DataContracts.Backups
{
    /// <summary>
    /// Body of the Commvault /Login request: the user name and password as attributes of one element.
    /// </summary>
    public class DM2ContentIndexing_CheckCredentialReq
    {
        public DM2ContentIndexing_CheckCredentialReq() { }

        public DM2ContentIndexing_CheckCredentialReq(string username, string password)
        {
            Username = username;
            Password = password;
        }

        [XmlAttribute("username")]
        public string Username { get; set; }

        [XmlAttribute("password")]
        public string Password { get; set; }
    }
}
