namespace SelbeLix.WAP.Billing.Common.Contracts
{
    /// <summary>
    /// Values of ISubscriptionData.State as the agent stores them: the WAP admin subscription
    /// state cast to int (Active 0, Suspended 1, Deleted 2), and Cancelled after them.
    /// </summary>
    public static class State
    {
        public const int Active = 0;
        public const int Suspended = 1;
        public const int Deleted = 2;
        public const int Cancelled = 3;
    }
}
