/*
 * Defines the VM deploy messages as aliases of VConnectResources constants, so each text exists
 * once. A const can only be initialised from another constant, so each referenced
 * VConnectResources member is itself const. The placeholders are whatever those texts contain.
 */
using SelbeLix.WAP.VConnect.Common;

namespace SelbeLix.WAP.Common
{
    /// <summary>
    /// Messages of the VM deploy operations (VmCustomScriptOperation); the texts are those of
    /// VConnectResources for the same checks.
    /// </summary>
    internal static partial class Resources
    {
        internal const string WorkflowImportErrors_InvalidConnectionTypeParameter = VConnectResources.InvalidConnectionType;
        internal const string VmOpsApiImport_SpecificConnectionNameNotFound = VConnectResources.NoSubscriptionConnectionFound;
        internal const string VmOpsApiImport_VMTemplateForSubscriptionNotFound = VConnectResources.TemplateNotFoundInSubscriptonConnection;
        internal const string VmOpsApiImport_ComputeInstanceByName = VConnectResources.VMInstanceSizeNotFoundForSubscriptonConnection;
        internal const string VMController_SingleDeploymentQuotaExceeded = VConnectResources.NotEnoughQuotaToCreateTheVm;
        /// <summary>
        /// This is the only literal here, a one-character separator rather than an alias.
        /// </summary>
        internal const string VmController_VmNameSuffixSeperatorDefault = "-";
        internal const string VmOperations_DeployVm = VConnectResources.WaitingForTheVMToBeDeployed;
    }
}
