/*
 * Fixed texts for the billing API's refused requests; entries containing {0} are composite format
 * strings to fill with string.Format, and the others are used as they are.
 */
namespace SelbeLix.WAP.Billing.Api.Global
{
    /// <summary>
    /// Messages of the requests the billing API refuses (400 Bad Request).
    /// </summary>
    public static class ErrorMessages
    {
        public const string EmptySubscription = "The subscription id is empty.";

        /// <summary>
        /// Takes the rejected subscription id as its single format argument.
        /// </summary>
        public const string InvalidSubscriptionFormat = "The subscription id '{0}' is not a valid GUID.";

        public const string NullInput = "The input is empty.";

        public const string NonWapDeploymentError = "The resource provider database settings can be changed only in a Windows Azure Pack deployment.";

        public const string InvalidLastId = "The last id '{0}' is not a number.";

        public const string InvalidBatchSize = "The batch size must not be negative.";
    }
}
