/*
 * Maps an operation name to a new IOperation instance for the SPF VM cloud platform. Create
 * matches a fixed set of names case-insensitively and builds those types directly, giving the
 * script-running ones server info from the server info factory. Any other name goes to reflection,
 * which finds a type by name among IOperation implementations, caches it, and invokes the first
 * constructor shape the type supports.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.VConnect.Platforms.Common.ConfigSetting;
using SelbeLix.WAP.VConnect.Platforms.SpfVmCloud.Operations;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace SelbeLix.WAP.VConnect.Platforms.SpfVmCloud
{
    public class SpfVmCloudOperationsProvider : IOperationsProvider
    {
        private readonly IVConnectOpsProviderRepositoryFactory _dbFactory;
        private readonly IServerInfoFactory _serverInfoFactory;
        /// <summary>
        /// Maps lower-cased operation names to their resolved types so the reflection lookup runs
        /// once per name; names that resolve to nothing are not stored.
        /// </summary>
        private readonly Dictionary<string, Type> _opTypeCache = new Dictionary<string, Type>();

        public SpfVmCloudOperationsProvider(IVConnectOpsProviderRepositoryFactory factory, IServerInfoFactory serverInfoFactory)
        {
            _dbFactory = factory;
            _serverInfoFactory = serverInfoFactory;
        }

        public IOperation Create(string operationName, JsonParameters inputParameters)
        {
            // Lower-casing lets "AttachVmSubnetOp" and "attachvmsubnetop" reach the same case.
            string operationNameLowerCase = operationName.ToLowerInvariant();
            switch (operationNameLowerCase)
            {
                // This name and "spfvmscriptop" both build an SpfVmScriptOp with the same
                // arguments.
                case "finalizeparamsop":
                    {
                        return new SpfVmScriptOp(_dbFactory, inputParameters, _serverInfoFactory.GetServerInfo(), _serverInfoFactory.ScriptsBaseDir);
                    }

                case "createtenantspfvmop":
                    {
                        return new CreateTenantSpfVmOp(_dbFactory, inputParameters);
                    }

                case "deployspfvmop":
                    {
                        return new DeploySpfVmOp(_dbFactory, inputParameters);
                    }

                case "spfvmscriptop":
                    {
                        ScriptServerInfo serverInfo = _serverInfoFactory.GetServerInfo();
                        return new SpfVmScriptOp(_dbFactory, inputParameters, serverInfo, _serverInfoFactory.ScriptsBaseDir);
                    }

                case "attachvmsubnetop":
                    {
                        return new AttachVmSubnetOp(_dbFactory, inputParameters, _serverInfoFactory.GetServerInfo(), _serverInfoFactory.ScriptsBaseDir);
                    }

                case "finishcreatespfvmop":
                    {
                        return new FinishCreateSpfVmOp(_dbFactory, inputParameters);
                    }

                case "deletespfvmop":
                    {
                        return new DeleteSpfVmOp(_dbFactory, inputParameters);
                    }

                case "discoverspfvmsop":
                    {
                        return new DiscoverSpfVMsOp(_dbFactory, inputParameters);
                    }

                default:
                    {
                        // The name keeps its original spelling here, and that is what the type
                        // lookup receives.
                        return GetOp(operationName, _dbFactory, inputParameters);
                    }
            }
        }

        private IOperation GetOp(
            string opName,
            IVConnectOpsProviderRepositoryFactory factory,
            JsonParameters input)
        {
            Type opType = GetOpType(opName);

            if (opType == null)
            {
                throw new Exception($"SpfVmCloudOperationsProvider: Operation: {opName} implementation type not found.");
            }

            // VConnectOperation types are checked first and accept only the (factory, parameters)
            // constructor; other IOperation types may fall back to fewer arguments.
            if (typeof(VConnectOperation).IsAssignableFrom(opType))
            {
                return CreateVConnectOperation(opName, factory, input, opType);
            }

            if (typeof(IOperation).IsAssignableFrom(opType))
            {
                // Constructor shapes are tried in order: (factory, parameters), then (parameters),
                // then none, and the first one found is invoked.
                ConstructorInfo ctor = opType.GetConstructor(new Type[] { typeof(IVConnectOpsProviderRepositoryFactory), typeof(JsonParameters) });
                if (ctor != null)
                {
                    return (IOperation)ctor.Invoke(new object[] { factory, input });
                }

                ctor = opType.GetConstructor(new Type[] { typeof(JsonParameters) });
                if (ctor != null)
                {
                    return (IOperation)ctor.Invoke(new object[] { input });
                }

                ctor = opType.GetConstructor(new Type[] { });
                if (ctor != null)
                {
                    return (IOperation)ctor.Invoke(new object[] { });
                }

                throw new Exception($"Operation: {opName} does not have a ctor that has any valid ctors.");
            }

            // Reached when the resolved type is neither a VConnectOperation nor an IOperation.
            throw new Exception($"Operation: {opName} does not implement: {typeof(IOperation).FullName}.");
        }

        private static IOperation CreateVConnectOperation(string opName, IVConnectOpsProviderRepositoryFactory factory, JsonParameters input, Type type)
        {
            ConstructorInfo ctor = type.GetConstructor(new Type[] { typeof(IVConnectOpsProviderRepositoryFactory), typeof(JsonParameters) });
            if (ctor != null)
            {
                return (IOperation)ctor.Invoke(new object[] { factory, input });
            }

            throw new Exception($"Operation: {opName} does not have a ctor that takes: {typeof(IVConnectOpsProviderRepositoryFactory).FullName} and {typeof(JsonParameters).FullName}.");
        }

        private Type GetOpType(string opName)
        {
            // Keys are lower-cased, so names that differ only in case share one cache entry.
            if (!_opTypeCache.ContainsKey(opName.ToLower()))
            {
                // A failed lookup returns null without caching, so the same unknown name is
                // searched again on every call.
                Type type = Utils.GetTypeFromName(opName, typeof(IOperation), "Operations");
                if (type == null)
                {
                    return null;
                }

                _opTypeCache.Add(opName.ToLower(), type);
            }

            return _opTypeCache[opName.ToLower()];
        }
    }
}
