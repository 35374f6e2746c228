using SelbeLix.WAP.SpfClient;
using SelbeLix.WAP.SpfClient.Common;

namespace SelbeLix.WAP.SpfClient2012
{
    /// <summary>
    /// The SPF 2012 R2 client: the same OData client as SpfClient16, behind ICASpfClient.
    /// </summary>
    public class SpfClient12
    {
        public static ICASpfClient Create(string spfUrl, string userName, string password, string domain = null, string ownerName = null)
        {
            return new CASpfClient(spfUrl, userName, password, domain, ownerName);
        }
    }
}
