namespace SelbeLix.WAP.VConnect.Common.Operations
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Reflection;

    using SelbeLix.Operations.Common;
    using SelbeLix.WAP.VConnect.DataContracts.IRepository;
    using SelbeLix.WAP.VConnect.Public.Contracts;

    /// <summary>
    /// The default vConnect operations provider: an operation name is the name of an IOperation
    /// type, built with the repository factory and the input parameters when it takes them.
    /// </summary>
    public class VConnectOperationsProvider : IOperationsProvider
    {
        private readonly IVConnectRepositoryFactory _repositoryFactory;
        private readonly ConcurrentDictionary<string, Type> _opTypeCache = new ConcurrentDictionary<string, Type>();

        public VConnectOperationsProvider(IVConnectRepositoryFactory repositoryFactory)
        {
            _repositoryFactory = repositoryFactory;
        }

        public IOperation Create(string operationName, JsonParameters inputParameters)
        {
            var type = GetOpType(operationName);
            if (type == null)
            {
                throw new Exception($"VConnectOperationsProvider: Operation: {operationName} implementation type not found.");
            }

            // Most specific constructor first: the vConnect factory, then the provider factory
            // interface, then the input only, then none.
            foreach (var factoryType in new[] { typeof(IVConnectRepositoryFactory), typeof(IVConnectOpsProviderRepositoryFactory) })
            {
                var ctor = type.GetConstructor(new[] { factoryType, typeof(JsonParameters) });
                if (ctor != null)
                {
                    return (IOperation)ctor.Invoke(new object[] { _repositoryFactory, inputParameters });
                }
            }

            var inputCtor = type.GetConstructor(new[] { typeof(JsonParameters) });
            if (inputCtor != null)
            {
                return (IOperation)inputCtor.Invoke(new object[] { inputParameters });
            }

            var defaultCtor = type.GetConstructor(Type.EmptyTypes);
            if (defaultCtor != null)
            {
                return (IOperation)defaultCtor.Invoke(new object[0]);
            }

            throw new Exception($"Operation: {operationName} does not have a constructor taking the repository factory and the input parameters.");
        }

        /// <summary>
        /// Only found types are cached, so a name not found is looked up again on the next call.
        /// </summary>
        private Type GetOpType(string operationName)
        {
            var key = operationName.ToLowerInvariant();
            if (!_opTypeCache.TryGetValue(key, out var type))
            {
                // Templates name their operations by the short type name (typeof(DeleteVMOp).Name).
                type = SelbeLix.Infra.Common.Utils.GetTypeFromName(operationName, typeof(IOperation))
                    ?? FindLoadableType(typeof(IOperation), operationName);
                if (type != null)
                {
                    _opTypeCache[key] = type;
                }
            }
            return type;
        }

        /// <summary>
        /// The concrete type of this library that is assignable to the given type and has the given
        /// short name (ignoring case), or null.
        /// </summary>
        internal static Type FindLoadableType(Type assignableTo, string shortName)
        {
            return GetLoadableTypes().FirstOrDefault(t => !t.IsAbstract && assignableTo.IsAssignableFrom(t) && string.Equals(t.Name, shortName, StringComparison.OrdinalIgnoreCase));
        }

        private static Type[] GetLoadableTypes()
        {
            try
            {
                return typeof(VConnectOperationsProvider).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null).ToArray();
            }
        }
    }
}
