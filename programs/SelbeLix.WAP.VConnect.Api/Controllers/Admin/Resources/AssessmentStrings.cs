/*
 * Texts for the admin's assessment jobs, added to the Strings class of this namespace, which is a
 * different class from the Strings in SelbeLix.Api.Controllers; each takes one argument through
 * string.Format.
 */
namespace SelbeLix.WAP.VConnect.Api.Controllers.Admin.Resources
{
    /// <summary>
    /// Texts of the admin's assessment jobs (AssessmentController).
    /// </summary>
    internal static partial class Strings
    {
        internal const string Exceptions_DisoveredResourceCouldNotBeFound = "Discovered resource {0} could not be found.";
        internal const string Exceptions_AssessmentForResourceTypeNotSupported = "Assessment of resource type {0} is not supported.";
        internal const string Labels_ReDiscoveryJobForSpecificResource = "Re-discovery and assessment of {0}";
    }
}
