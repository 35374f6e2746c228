/*
 * Extension methods convert the operation and deployment interfaces to their SQL entity classes or
 * info classes. Each one delegates to DataMapper.Map with the source and target types named
 * explicitly.
 */
namespace SelbeLix.Operations.Persistence.Sql
{
	using SelbeLix.Operations.Common;

	public static class SqlDataMapper
	{
		public static OperationData ToOperationData(this IOperationData info)
		{
			return DataMapper.Map<IOperationData, OperationData>(info);
		}

		public static OperationInfo ToOperationInfo(this IOperationData data)
		{
			return DataMapper.Map<IOperationData, OperationInfo>(data);
		}

		public static DeploymentData ToDeploymentData(this IDeploymentData info)
		{
			return DataMapper.Map<IDeploymentData, DeploymentData>(info);
		}

		public static DeploymentInfo ToDeploymentInfo(this IDeploymentData data)
		{
			return DataMapper.Map<IDeploymentData, DeploymentInfo>(data);
		}
	}
}
