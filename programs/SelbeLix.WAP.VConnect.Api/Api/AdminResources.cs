/*
 * Constant texts for the tenant's resource-template call logs; the NotSupported and Missing
 * entries each take one format argument.
 */
namespace SelbeLix.Api
{
    /// <summary>
    /// Call-log texts of the tenant's resource-template actions.
    /// </summary>
    public static class AdminResources
    {
        public const string RsTemplate_NotSupported = "Resource templates of type {0} cannot be cloned.";
        public const string RsTemplate_Missing = "Resource template {0} does not exist.";
        public const string RsTemplate_Cloned = "The resource template was cloned.";
        public const string RsTemplate_Deleted = "The resource template was deleted.";
    }
}
