namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM
{
    /// <summary>
    /// Names a VM of a subscription and the operation (power action or command) to run on it.
    /// </summary>
    public class VMOperationInput
    {
        public string SubscriptionId { get; set; }

        public int VMConfigId { get; set; }

        public string VMName { get; set; }

        public int ConnectionId { get; set; }

        public string Operation { get; set; }

        public string HostServerUrl { get; set; }

        public string HostName { get; set; }
    }
}
