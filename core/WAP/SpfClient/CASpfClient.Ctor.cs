/*
 * Gives CASpfClient a constructor that passes the SPF URL, the credentials, and the optional
 * domain and owner name to its base class unchanged.
 */
namespace SelbeLix.WAP.SpfClient
{
    public partial class CASpfClient
    {
        public CASpfClient(string spfUrl, string userName, string password, string domain = null, string ownerName = null)
            : base(spfUrl, userName, password, domain, ownerName)
        {
        }
    }
}
