namespace SelbeLix.Operations.Persistence.Sql
{
    /// <summary>
    /// Names a service request's stored deployment uses: its resource-command step, that step's
    /// parameters (the connection and command keys of BaseConnectionOperationTemplate, the script file
    /// as ResourceCommandScriptOp reads it) and the deployment's input parameter with the command's values.
    /// </summary>
    public static class PersistenceConstants
    {
        public const string IS_USE_SYSTEM_FLOW = "IsUseSystemFlow";
        public const string INVOKE_RESOURCE_COMMAND_OPERATION = "ResourceCommandScriptOp";
        public const string RESOURCE_COMMAND_PROVIDER_NAME = "VConnectOperationsProvider";
        public const string SUBSCRIPTION_ID_PARAM_NAME = "SubscriptionId";
        public const string CONNECTION_ID_PARAM_NAME = SelbeLix.Operations.Common.BaseConnectionOperationTemplate.ConnectionId;
        public const string CONNECTION_TYPE_PARAM_NAME = "ConnectionType";
        public const string COMMAND_ID_PARAM_NAME = SelbeLix.Operations.Common.BaseConnectionOperationTemplate.CommandId;
        public const string COMMAND_SCRIPT_PATH_PARAM_NAME = "ScriptFileName";
        public const string REQUEST_MANAGEMENT_USERId_PARAM_NAME = "RequestManagementUserId";
        public const string COMMAND_PARAM_VALS = "CommandParams";
    }
}
