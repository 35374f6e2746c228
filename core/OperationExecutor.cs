/*
 * Resolves an operation's provider by name, copies the deployment and operation ids into its input
 * parameters, builds the executable operation and returns its result. Skipped operations succeed
 * at once, before any provider lookup.
 */
using SelbeLix.Operations.Common;


internal sealed class OperationExecutor
{
    private readonly IOperationsProviderFactory providerFactory;

    public OperationExecutor(IOperationsProviderFactory factory)
    {
        providerFactory = factory;
    }

    public OperationResult ExecuteOperation(IOperationData operation)
    {
        if (operation.IsSkip)
        {
            return OperationResult.GetSuccess(Settings.GetString(-1352520985), null);
        }

        IOperationsProvider provider = providerFactory.GetOperationProvider(operation.OperationProviderName);

        operation.InputParameters.AddOrUpdate(Settings.GetString(-1352521058), operation.DeploymentId.ToString());
        operation.InputParameters.AddOrUpdate(Settings.GetString(-1352521037), operation.OperationId.ToString());

        IOperation executable = provider.Create(operation.OperationName, operation.InputParameters);
        OperationResult result = null;

        // A result status already Running means an earlier call started async work, so its saved
        // AsyncState is polled instead of executing again.
        if (operation.ResultStatus == OperationResultStatus.Running)
        {
            result = executable.GetAsyncResult(operation.AsyncState);
        }
        else
        {
            result = executable.Execute();
        }

        return result;
    }
}
