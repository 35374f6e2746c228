/*
 * Message texts for the request-management actions. Strings is partial, so these constants join
 * every other part of Strings declared in this namespace. Entries with {0} are format strings
 * taking one argument.
 */
namespace SelbeLix.Api.Controllers
{
    /// <summary>Messages of the request-management actions (RequestManagementController).</summary>
    internal static partial class Strings
    {
        internal const string DbSettingValidationError = "The database setting is not valid.";
        internal const string RmsServiceNotInitialized = "The request management service is not initialized.";
        internal const string InvalidOperation = "Invalid operation: {0}";
        internal const string UserIdAlreadyExists = "User id '{0}' already exists.";
        internal const string UserNotFound = "User '{0}' was not found.";
        internal const string ApprovalTierAlreadyExists = "Approval tier '{0}' already exists.";
        internal const string CannotDeleteApprovalTierWhenParticipantsExist = "The approval tier cannot be deleted while it has participants.";
    }
}
