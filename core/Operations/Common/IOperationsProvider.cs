/*
 * Builds a runnable operation from an operation name and its input parameters.
 */
namespace SelbeLix.Operations.Common
{
	public interface IOperationsProvider
	{
		IOperation Create(string operationName, JsonParameters inputParameters);
	}
}
