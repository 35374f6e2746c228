/*
 * Resolves operation providers by name, loading the type by reflection on the first request and
 * caching the instance. A null name selects the built-in DefaultOperationsProvider. The public
 * factory wraps an internal one, so each DefaultOperationsProviderFactory instance keeps its own
 * cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SelbeLix.Infra.Operations.Common;
using SelbeLix.Infra.Operations.Common.Invoker;

namespace SelbeLix.WAP.VConnect.Common.Operations
{
    public class DefaultOperationsProviderFactory : IOperationsProviderFactory
    {
        readonly InternalDefaultOperationsProviderFactory _internal = new InternalDefaultOperationsProviderFactory();
        public IOperationsProvider GetOperationProvider(string providerName)
        {
            return _internal.GetOperationProvider(providerName);
        }

    }



    internal class InternalDefaultOperationsProviderFactory : IOperationsProviderFactory
    {
        /// <summary>
        /// Keys are lower-cased names, so "MyProvider" and "myprovider" share one instance.
        /// </summary>
        private readonly Dictionary<string, IOperationsProvider> _providerCache =
            new Dictionary<string, IOperationsProvider>();

        private readonly object _cacheLock = new object();

        public IOperationsProvider GetOperationProvider(string providerName)
        {
            providerName = providerName ?? "DefaultOperationsProvider";
            lock (_cacheLock)
            {
                if (_providerCache.ContainsKey(providerName.ToLower()))
                {
                    return _providerCache[providerName.ToLower()];
                }
            }
            // A miss falls through to GetProvider, which checks again under the lock in case
            // another thread loaded the provider in the meantime.
            return GetProvider(providerName);
        }

        private IOperationsProvider GetProvider(string providerName)
        {
            lock (_cacheLock)
            {
                if (!_providerCache.ContainsKey(providerName.ToLower()))
                {
                    // LoadProvider runs inside the lock, so other lookups wait during a load. If
                    // it throws, nothing is cached and the next call tries again.
                    _providerCache.Add(providerName.ToLower(), LoadProvider(providerName));
                }
                return _providerCache[providerName.ToLower()];
            }
        }

        private static IOperationsProvider LoadProvider(string providerName)
        {
            if (providerName == null ||
                providerName.Equals("DefaultOperationsProvider", StringComparison.OrdinalIgnoreCase))
            {
                return new DefaultOperationsProvider();
            }

            // Type.GetType needs an assembly-qualified name for types outside the calling assembly
            // and the core library.
            var providerType = Type.GetType(providerName);
            if (!providerType.GetInterfaces().Contains(typeof(IOperationsProvider)))
            {
                throw new Exception(string.Format("Provider: {0} does not implement: {1}", providerName,
                                                  typeof (IOperationsProvider).FullName));
            }
            // This overload finds only a public parameterless constructor.
            var defaultCtor = providerType.GetConstructor(new Type[0]);
            if (defaultCtor != null)
            {
                return (IOperationsProvider)defaultCtor.Invoke(new object[0]);
            }
            throw new Exception(string.Format("Provider: {0} does not have a default parameterless ctor.", providerName));
        }
    }
}
