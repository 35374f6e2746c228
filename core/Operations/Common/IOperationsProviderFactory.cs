/*
 * Returns the provider for a name, such as an operation's OperationProviderName.
 */
namespace SelbeLix.Operations.Common
{
	public interface IOperationsProviderFactory
	{
		IOperationsProvider GetOperationProvider(string providerName);
	}
}
