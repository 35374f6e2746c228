/*
 * Holds the vConnect message texts as string constants, many of them composite format strings
 * whose numbered placeholders are filled with string.Format.
 */
namespace SelbeLix.WAP.VConnect.Common
{
    /// <summary>
    /// The vConnect message texts (the resource table the engine and its operations read).
    /// </summary>
    public static class VConnectResources
    {
        public const string TASK_MIGRATE_VMS_TO_FOLDERS = "Migrate VMs to folders";
        public const string TASK_MIGRATE_VMS_TO_FOLDERS_MIGRATE_FAILED = "Migrating VMs to folders failed: {0}";
        public const string InvalidConnectionType = "Invalid connection type '{0}'.";
        /// <summary>
        /// Arguments: {0} subscription, {1} connection, {2} connection type. The placeholders
        /// appear out of order in the text, so callers must pass them in this numeric order.
        /// </summary>
        public const string NoSubscriptionConnectionFound = "No connection '{1}' of type '{2}' found for subscription '{0}'.";
        /// <summary>
        /// {3} is the template name; {0}, {1} and {2} follow the same order as
        /// NoSubscriptionConnectionFound.
        /// </summary>
        public const string TemplateNotFoundInSubscriptonConnection = "Template '{3}' not found in connection '{1}' ({2}) of subscription '{0}'.";
        /// <summary>
        /// {3} is the instance size; the other three arguments are the same as for the template
        /// message.
        /// </summary>
        public const string VMInstanceSizeNotFoundForSubscriptonConnection = "Instance size '{3}' not found in connection '{1}' ({2}) of subscription '{0}'.";
        public const string NotEnoughQuotaToCreateTheVm = "Not enough quota to create the VM: {0}";
        public const string NoAvailableVmNameForTheCurrentRange = "No VM name is available in the current range.";
        public const string WaitingForTheVMToBeDeployed = "Waiting for the VM to be deployed.";
        /// <summary>
        /// {0} and {1} identify the VM and {2} is the state it was found in.
        /// </summary>
        public const string VMDeploymentCanNotBeCompletedBecauseTheVmIsDeleted = "The deployment of VM '{0}' ({1}) cannot be completed because the VM is deleted (state {2}).";
        /// <summary>
        /// Same arguments as the deleted-VM message, plus {3} for the error detail.
        /// </summary>
        public const string VMDeploymentCanNotBeCompletedBecauseVmStatusIsInError = "The deployment of VM '{0}' ({1}) cannot be completed because the VM is in error (state {2}): {3}";
        public const string WaitingForVmStatus = "Waiting for the status of VM '{0}' ({1}).";
        /// <summary>
        /// {0} is a single preformatted argument naming the VMs still pending.
        /// </summary>
        public const string VmsStillRunning = "VMs still being deployed: {0}";
        public const string VMDeploymentCompletedSuccesfully = "VM deployment completed successfully.";
        public const string ParameterNotSupplied = "Parameters not supplied: {0}";
        public const string ResourceTemplateIdNotExists = "Resource template with id {0} does not exist.";
        public const string ResourceTemplateExists = "A resource template with this name already exists.";
    }
}
