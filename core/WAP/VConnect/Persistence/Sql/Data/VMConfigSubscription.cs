/*
 * Pairs one VM configuration with its subscription and holds a default hidden resource group name.
 */
using SelbeLix.WAP.VConnect.Api.Data;

namespace SelbeLix.WAP.VConnect.Persistence.Sql.Data
{
    public class VMConfigSubscription
    {
        public const string DEFAULT_HIDDEN_RESOURCE_GROUP_NAME = "vconnecthidden";

        public VMConfigData VMConfig { get; set; }
        public SubscriptionData Sub { get; set; }
    }
}
