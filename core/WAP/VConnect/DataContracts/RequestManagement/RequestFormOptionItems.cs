namespace SelbeLix.WAP.VConnect.DataContracts.RequestManagement
{
    /// <summary>
    /// The status groups a request forms page can be narrowed to; any other value lists forms in
    /// every state.
    /// </summary>
    public static class RequestFormOptionItems
    {
        public const string InProgress = "InProgress";
        public const string Complete = "Complete";
    }
}
