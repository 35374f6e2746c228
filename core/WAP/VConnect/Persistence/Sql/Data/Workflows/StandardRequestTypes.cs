using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace SelbeLix.WAP.VConnect.Persistence.Sql.Data.Workflows
{
    /// <summary>
    /// Request kind names stored as plain strings, so renaming a value breaks matching against
    /// records already saved.
    /// </summary>
    public static class StandardRequestTypes
    {
        /// <summary>
        /// Event type for the creation of a approval request.
        /// </summary>
        public const string DeploymentRequestApproval = "DeploymentRequestApproval";

        /// <summary>
        /// Event type for the creation of a approval request.
        /// </summary>
        public const string ServiceRequestApproval = "ServiceRequestApproval";
    }
}
