namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    /// <summary>
    /// Names of the request-processing parameters the controllers hand to the services.
    /// </summary>
    public static class VConnectReqProcessingKeys
    {
        public const string ProcessingType = "ProcessingType";
    }

    /// <summary>
    /// How a request is processed: Sync while the caller waits.
    /// </summary>
    public static class RequestProcessType
    {
        public const string Sync = "Sync";
    }
}
