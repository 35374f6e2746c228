namespace SelbeLix.WAP.VConnect.Api.Data.Discovery
{
    /// <summary>
    /// The latest discovery job that found resources on one platform connection.
    /// </summary>
    public class DiscoveryConnectionJob
    {
        public int ConnectionId { get; set; }

        public long JobId { get; set; }
    }
}
