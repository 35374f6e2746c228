/*
 * Turns an operation name and JSON input parameters into a runnable IOperation. Create matches
 * eight known names case-insensitively and builds them directly with the shared repository
 * factory. Any other name falls through to GetOp, which resolves a type by name and builds it by
 * reflection. Resolved types are cached per provider instance in a dictionary keyed by the
 * lowercased name, so later calls for the same name skip the lookup.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Platforms.Aws.Operations;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.Common;
using System.Collections.Generic;
using System.Reflection;

namespace SelbeLix.WAP.VConnect.Platforms.Aws
{
    public class AwsEc2VmOperationsProvider : IOperationsProvider
    {
        private readonly IVConnectOpsProviderRepositoryFactory _dbFactory;
        /// <summary>
        /// Only successful lookups are stored, so a name that cannot be resolved repeats the search
        /// on every call.
        /// </summary>
        private readonly Dictionary<string, System.Type> _opTypeCache = new Dictionary<string, System.Type>();

        public AwsEc2VmOperationsProvider(IVConnectOpsProviderRepositoryFactory factory)
        {
            _dbFactory = factory;
        }

        public IOperation Create(string operationName, JsonParameters inputParameters)
        {
            // Matching ignores case: "DeployAwsEc2VmOp" and "DEPLOYAWSEC2VMOP" both lower to
            // "deployawsec2vmop" and produce DeployAwsEc2VmOp; a null name throws here.
            var opNameLowered = operationName.ToLowerInvariant();
            switch (opNameLowered)
            {
                case "deployawsec2vmop":
                    return new DeployAwsEc2VmOp(_dbFactory, inputParameters);
                case "finishcreateawsec2vmop":
                    return new FinishCreateAwsEc2VmOp(_dbFactory, inputParameters);
                case "deleteawsec2vmop":
                    return new DeleteAwsEc2VmOp(_dbFactory, inputParameters);
                case "awsimportvmdisksop":
                    return new AwsImportVmDisksOp(_dbFactory, inputParameters);
                case "createawss3bucketop":
                    return new CreateAwsS3BucketOp(_dbFactory, inputParameters);
                case "createawssecuritygroupop":
                    return new CreateAwsSecurityGroupOp(_dbFactory, inputParameters);
                case "awschecktaskcompletionop":
                    return new AwsCheckTaskCompletionOp(_dbFactory, inputParameters);
                case "awsattachvolumetoinstanceop":
                    return new AwsAttachVolumeToInstanceOp(_dbFactory, inputParameters);
                default:
                    // The original casing is passed on, and GetOpType lowercases it for the cache
                    // key.
                    return GetOp(operationName, _dbFactory, inputParameters);
            }
        }


        /// <summary>
        /// Throws instead of returning null when no type resolves, when the type is not an
        /// IOperation, or when no usable constructor exists.
        /// </summary>
        private IOperation GetOp(string opName, IVConnectOpsProviderRepositoryFactory factory, JsonParameters input)
        {
            var implType = GetOpType(opName);
            if (implType == null)
            {
                throw new System.Exception($"AwsEc2VmOperationsProvider: Operation: {opName} implementation type not found.");
            }

            // This test runs before the general IOperation branch, so VConnectOperation types get
            // no fallback to simpler constructors.
            if (typeof(VConnectOperation).IsAssignableFrom(implType))
            {
                // operation derives from VConnectOperation and so has a factory and parameters
                return CreateVConnectOperation(opName, factory, input, implType);
            }
            else if (typeof(IOperation).IsAssignableFrom(implType))
            {
                // Constructors are tried from most to fewest arguments and the first public match
                // wins, so a type with both a (factory, parameters) and a (parameters) constructor
                // receives the factory.
                var ctorInfoFactoryParams = implType.GetConstructor(new System.Type[] { typeof(IVConnectOpsProviderRepositoryFactory), typeof(JsonParameters) });
                if (ctorInfoFactoryParams != null)
                {
                    return (IOperation)ctorInfoFactoryParams.Invoke(new object[] { factory, input });
                }

                var ctorInfoOnlyParams = implType.GetConstructor(new System.Type[] { typeof(JsonParameters) });
                if (ctorInfoOnlyParams != null)
                {
                    return (IOperation)ctorInfoOnlyParams.Invoke(new object[] { input });
                }

                var ctorInfoDefault = implType.GetConstructor(new System.Type[] { });
                if (ctorInfoDefault != null)
                {
                    return (IOperation)ctorInfoDefault.Invoke(new object[] { });
                }

                throw new System.Exception($"Operation: {opName} does not have a ctor that has any valid ctors.");
            }
            else
            {
                throw new System.Exception($"Operation: {opName} does not implement: {typeof(IOperation).FullName}.");
            }
        }


        /// <summary>
        /// Needs an exact public (factory, parameters) constructor; GetConstructor ignores
        /// non-public ones, so a protected or internal constructor also ends in the exception
        /// below.
        /// </summary>
        private static IOperation CreateVConnectOperation(string opName, IVConnectOpsProviderRepositoryFactory factory, JsonParameters input, System.Type type)
        {
            var ctorInfo = type.GetConstructor(new System.Type[] { typeof(IVConnectOpsProviderRepositoryFactory), typeof(JsonParameters) });
            if (ctorInfo != null)
            {
                return (IOperation)ctorInfo.Invoke(new object[] { factory, input });
            }

            throw new System.Exception($"Operation: {opName} does not have a ctor that takes: {typeof(IVConnectOpsProviderRepositoryFactory).FullName} and {typeof(JsonParameters).FullName}.");
        }

        private System.Type GetOpType(string opName)
        {
            if (!_opTypeCache.ContainsKey(opName.ToLower()))
            {
                // Resolution is delegated to Utils.GetTypeFromName, with IOperation and
                // "Operations" as its extra arguments; a null result is returned without being
                // cached.
                var type = Utils.GetTypeFromName(opName, typeof(IOperation), "Operations");
                if (type == null)
                {
                    return null;
                }
                _opTypeCache.Add(opName.ToLower(), type);
            }

            // The value is read back through the lowercased key, so names that differ only in case
            // share one cache entry.
            return _opTypeCache[opName.ToLower()];
        }
    }
}
