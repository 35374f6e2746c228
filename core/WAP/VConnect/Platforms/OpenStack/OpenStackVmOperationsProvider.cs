/*
 * Builds an IOperation for the OpenStack VM platform from an operation name and JSON parameters.
 * Create matches four fixed names directly. Any other name goes to GetOp, which resolves a type by
 * name through Utils.GetTypeFromName, caches it per provider instance and builds it by reflection.
 * The repository factory given to the constructor is passed on to each operation whose constructor
 * accepts it. An unknown name, a type implementing neither VConnectOperation nor IOperation, or a
 * type without a usable constructor raises an Exception.
 */
using System;
using System.Collections.Generic;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Platforms.OpenStack.Operations;

namespace SelbeLix.WAP.VConnect.Platforms.OpenStack
{
    public class OpenStackVmOperationsProvider : IOperationsProvider
    {
        /// <summary>
        /// Maps lowercased operation names to resolved types. Failed lookups are never stored, so
        /// an unknown name is searched again on every call.
        /// </summary>
        readonly Dictionary<string, Type> _opTypeCache = new Dictionary<string, Type>();

        readonly IVConnectOpsProviderRepositoryFactory _dbFactory;
        public OpenStackVmOperationsProvider(IVConnectOpsProviderRepositoryFactory factory)
        {
            _dbFactory = factory;
        }

        public IOperation Create(string operationName, JsonParameters inputParameters)
        {

            // Lowercasing makes the match case-insensitive, so "DeployOpenStackVmOp" hits the
            // second case. A null name throws NullReferenceException here.
            switch (operationName.ToLowerInvariant())
            {
                case "createtenantopenstackvmop":
                    return new CreateTenantOpenStackVmOp(_dbFactory, inputParameters);
                case "deployopenstackvmop":
                    return new DeployOpenStackVmOp(_dbFactory, inputParameters);
                case "finishcreateopenstackvmop":
                    return new FinishCreateOpenStackVmOp(_dbFactory, inputParameters);
                case "deleteopenstackvmop":
                    return new DeleteOpenStackVmOp(_dbFactory, inputParameters);
                default:
                    // The reflection path receives the name as given, not the lowercased form.
                    return GetOp(operationName, _dbFactory, inputParameters);
            }
        }

        private IOperation GetOp(string opName, IVConnectOpsProviderRepositoryFactory factory, JsonParameters input)
        {
            var opType = GetOpType(opName);
            if (opType == null)
            {
                throw new Exception(string.Format("OpenStackVmOperationsProvider: Operation: {0} implementation type not found.", opName));
            }
            // VConnectOperation subclasses are checked first and must take (factory, parameters).
            // Other IOperation types may fall back to fewer arguments.
            if (typeof(VConnectOperation).IsAssignableFrom(opType))
            {
                return CreateVConnectOperation(opName, factory, input, opType);
            }
            if (typeof(IOperation).IsAssignableFrom(opType))
            {
                // Public constructors are tried from most to fewest arguments: (factory,
                // parameters), then parameters only, then none. The first match wins.
                var ctor1 = opType.GetConstructor(new[] { typeof(IVConnectOpsProviderRepositoryFactory), typeof(JsonParameters) });
                if (ctor1 != null)
                {
                    return (IOperation)ctor1.Invoke(new object[] { factory, input });
                }

                var ctor2 = opType.GetConstructor(new[] { typeof(JsonParameters) });
                if (ctor2 != null)
                {
                    return (IOperation)ctor2.Invoke(new object[] { input });
                }

                var ctor3 = opType.GetConstructor(new Type[0]);
                if (ctor3 != null)
                {
                    return (IOperation)ctor3.Invoke(new object[0]);
                }

                throw new Exception(string.Format("Operation: {0} does not have a ctor that has any valid ctors.", opName));
            }
            // Reached when the resolved type is neither a VConnectOperation nor an IOperation.
            throw new Exception(string.Format("Operation: {0} does not implement: {1}.", opName, typeof(IOperation).FullName));
        }

        /// <summary>
        /// No fallback constructor is tried here, so a VConnectOperation without this exact public
        /// signature always throws.
        /// </summary>
        private static IOperation CreateVConnectOperation(string opName, IVConnectOpsProviderRepositoryFactory factory, JsonParameters input, Type type)
        {
            var vcAppCtor = type.GetConstructor(new[] { typeof(IVConnectOpsProviderRepositoryFactory), typeof(JsonParameters) });
            if (vcAppCtor != null)
            {
                return (IOperation)vcAppCtor.Invoke(new object[] { factory, input });
            }

            throw new Exception(string.Format("Operation: {0} does not have a ctor that takes: {1} and {2}.", opName, typeof(IVConnectOpsProviderRepositoryFactory).FullName, typeof(JsonParameters).FullName));
        }

        private Type GetOpType(string opName)
        {
            // Names that differ only in case share one entry: after "FooOp" resolves, "fooop" is
            // served from the cache without a new lookup.
            if (_opTypeCache.ContainsKey(opName.ToLower()) == false)
            {
                var t = Utils.GetTypeFromName(opName, typeof(IOperation), "Operations");
                if (t == null)
                {
                    // Nothing is cached for a miss, and GetOp turns the null into an exception.
                    return null;
                }
                _opTypeCache.Add(opName.ToLower(), t);
            }

            return _opTypeCache[opName.ToLower()];
        }
    }
}
