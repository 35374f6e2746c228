/*
 * Builds a CASpfClient from the SPF URL, credentials and optional domain and owner, and returns it
 * as ICASpfClient.
 */
using SelbeLix.WAP.SpfClient;
using SelbeLix.WAP.SpfClient.Common;

namespace SelbeLix.WAP.SpfClient2016
{
    public class SpfClient16
    {
        public static ICASpfClient Create(string spfUrl, string userName, string password, string domain = null, string ownerName = null)
        {
            return new CASpfClient(spfUrl, userName, password, domain, ownerName);
        }
    }
}
