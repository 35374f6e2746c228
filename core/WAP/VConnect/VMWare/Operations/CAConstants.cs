namespace SelbeLix.WAP.VConnect.VMWare.Operations
{
    /// <summary>
    /// Step labels, step parameter names and update ids of the vCenter coded operation templates.
    /// </summary>
    public static class CAConstants
    {
        public const string OperationDescription_CreateResourcePoolForTenantIfNeeded = "Create the tenant's resource pool if needed";
        public const string OperationDescription_Deploy = "Deploy the virtual machine from its template";
        public const string OperationDescription_CustomizeVM = "Customize the virtual machine";
        public const string OperationDescription_SuccessAndFinishUp = "Record success and finish up";
        public const string OperationDescription_DscResultProcessing = "Process the deployment result";
        public const string OperationDescription_DeleteVM = "Delete the virtual machine";

        /// <summary>Step parameters; each fills the operation property of the same name.</summary>
        public const string OP_ParamKey_Disabled = "Disabled";
        public const string OP_ParamKey_UpdateId = "UpdateId";

        /// <summary>Update ids: 103 records a finished delete, 105 a finished deploy.</summary>
        public const string Msg_103 = "103";
        public const string Msg_105 = "105";
    }
}
