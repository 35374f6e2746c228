namespace SelbeLix.Api.Controllers
{
    /// <summary>
    /// Texts of the discovery jobs (DiscoveryController): its messages, the input name of the job id
    /// its operations read, and its deployment's name.
    /// </summary>
    internal static partial class Strings
    {
        internal const string DiscoveryConfigIsNull = "A discovery job needs at least one platform connection config.";
        internal const string JobIdParamKey = "DiscoveryJobId";
        internal const string VmMacAddressDeploymentName = "Discovery job {0}";
    }
}
