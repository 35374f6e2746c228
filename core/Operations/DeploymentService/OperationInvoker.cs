/*
 * Runs a single operation in three steps. It looks up the operation's provider by name in an
 * IOperationsProviderFactory, then asks that provider to build the named operation with the input
 * parameters. It then either executes the operation or fetches a pending result using an async
 * state string. OperationInvoker only forwards each call to InternalOperationInvoker.
 */
using SelbeLix.Infra.Operations.Common;
using SelbeLix.Infra.Operations.Common.Invoker;

namespace SelbeLix.Operations.DeploymentService
{
    public class OperationInvoker : IOperationInvoker
    {
        private readonly IOperationsProviderFactory _factory;
        private readonly InternalOperationInvoker _internal;

        public OperationInvoker(IOperationsProviderFactory factory)
        {
            _factory = factory;
            _internal = new InternalOperationInvoker(factory);

        }

        public OperationResult Invoke(IOperationInput operationData)
        {
            return _internal.Invoke(operationData);
        }

        public OperationResult GetAsyncResult(IOperationInput operationData, string asyncState)
        {
            return _internal.GetAsyncResult(operationData, asyncState);
        }
    }

    internal class InternalOperationInvoker : IOperationInvoker
    {
        private readonly IOperationsProviderFactory _factory;

        public InternalOperationInvoker(IOperationsProviderFactory factory)
        {
            _factory = factory;
        }

        public OperationResult Invoke(IOperationInput operationData)
        {
            var provider = _factory.GetOperationProvider(operationData.OperationProviderName);
            // A new operation object is created on every call, so the only thing that carries over
            // between Invoke and GetAsyncResult is asyncState.
            var op = provider.Create(operationData.OperationName, operationData.InputParameters);
            return op.Execute();
        }

        public OperationResult GetAsyncResult(IOperationInput operationData, string asyncState)
        {
            var provider = _factory.GetOperationProvider(operationData.OperationProviderName);
            var op = provider.Create(operationData.OperationName, operationData.InputParameters);
            // The operation is rebuilt from the same inputs and asked for the result that matches
            // asyncState.
            return op.GetAsyncResult(asyncState);
        }
    }
}
