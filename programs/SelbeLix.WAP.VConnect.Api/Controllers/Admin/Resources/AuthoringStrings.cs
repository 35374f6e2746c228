/*
 * Adds two constant texts to the same partial Strings class, shown when the database is not ready
 * or authoring is turned off.
 */
namespace SelbeLix.WAP.VConnect.Api.Controllers.Admin.Resources
{
    /// <summary>
    /// Texts of the admin's authoring endpoints (AuthoringController).
    /// </summary>
    internal static partial class Strings
    {
        internal const string DB_Update_Runner = "The vConnect database is not configured or not up to date; configure or update it first.";
        internal const string Authoring_Not_Enabled_Message = "Authoring is not enabled: set the IsAdvancedPowerScript app setting to true.";
    }
}
