/*
 * Extension methods that turn operation and deployment interface instances into concrete data or
 * info objects, each one passing its source to DataMapper.Map with the interface and target type
 * as generic arguments.
 */
using SelbeLix.Infra.Operations.Common;
using SelbeLix.Infra.Operations.Common.DomainModel;
using SelbeLix.Infra.Operations.Common.Helpers;

namespace SelbeLix.Infra.Operations.Persistence.Sql
{
    public static class SqlDataMapper
    {
        public static OperationData ToOperationData(this IOperationData info)
        {
            return DataMapper.Map<IOperationData, OperationData>(info);
        }

        /// <summary>
        /// The same IOperationData source can become either OperationData or OperationInfo, and
        /// only the second generic argument of the Map call selects which.
        /// </summary>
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
