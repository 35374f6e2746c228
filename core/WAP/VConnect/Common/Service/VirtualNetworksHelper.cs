using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data;
using System;
using System.Linq;

namespace SelbeLix.WAP.VConnect.Common.Service
{
    public class VirtualNetworksHelper
    {
        public VirtualNetworksHelper()
        { 
        }

        /// <summary>
        /// A full name must arrive as the subscription id, a colon, then a name that contains
        /// "/subscriptions/". Any other shape throws.
        /// </summary>
        public static String CheckAndGetVConnectNetworkName(string userGivenName, string subscriptionId)
        {           
            if (userGivenName.Contains("/subscriptions/"))
            {
                //user already gave complete name. Validate it. 
                // getting subscription of the name given by the user
                string[] dataFromName = userGivenName.Split(':');
                // The second part must be the resource path, which contains "/subscriptions/".
                if(dataFromName.Length == 2 && subscriptionId.Equals(dataFromName[0]) && dataFromName[1].Contains("/subscriptions/"))
                {
                    return userGivenName;
                }
                else
                {
                    throw new SelbeLixOpError("Virtual network name is of wrong format.");
                }
            }
            else
            {
                // make the complete name using given name and subscription id
                var VSwitchPrefix = "/subscriptions/" + subscriptionId + "/" + "resourcegroups" + "/" + VMConfigSubscription.DEFAULT_HIDDEN_RESOURCE_GROUP_NAME + "/" +
                    "providers/vconnectnetwork/";
                return VSwitchPrefix + userGivenName;
            }
        }
    }
}
