using SelbeLix.WAP.VConnect.Api.Data;

namespace SelbeLix.WAP.VConnect.Persistence.Sql.Data
{
    public class VMConfigSubscription
    {
        public VMConfigData VMConfig { get; set; }
        public SubscriptionData Sub { get; set; }
    }
}
