/*
 * Maps a provider name to one cached IOperationsProvider instance per factory and creates each
 * instance on first request. GetOperationProvider first checks the cache by the lowercased name.
 * It sends a null or empty name to the default VConnect provider. It then matches four known
 * platforms, each by its constant or by a fully qualified interface name, ignoring case. Those
 * four are built by dedicated getters and cached under their constant's lowercased name, and any
 * other name is resolved by reflection in HandleSpecificProvider and cached under its own
 * lowercased form. All cache reads and writes happen under one lock object, and every provider
 * built here receives the repository factory given to the constructor.
 */
namespace SelbeLix.WAP.VConnect.Common.Operations
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    using SelbeLix.Operations.Common;
    using SelbeLix.WAP.Common;
    using SelbeLix.WAP.VConnect.DataContracts;
    using SelbeLix.WAP.VConnect.DataContracts.IRepository;
    using SelbeLix.WAP.VConnect.Platforms.WapWebsites;
    using SelbeLix.WAP.VConnect.Platforms.SpfVmCloud;
    using SelbeLix.WAP.VConnect.Api;

    #region VConnectOperationsProviderFactory

    public class VConnectOperationsProviderFactory : IOperationsProviderFactory
    {
        /// <summary>
        /// Guards _operationsProviders. Every getter holds it for its whole check-create-read
        /// sequence, so two threads asking for the same missing name build only one provider.
        /// </summary>
        private readonly object lockObj = new object();

        /// <summary>
        /// Keys are lowercased: either a platform constant or the caller's own name for reflected
        /// providers. An alias such as a full interface name is never stored as a key, so it misses
        /// the first lookup and reaches its platform getter, which returns the instance cached
        /// under the constant.
        /// </summary>
        private readonly Dictionary<string, IOperationsProvider> _operationsProviders = new Dictionary<string, IOperationsProvider>();

        /// <summary>
        /// Handed to every provider this factory constructs, and also to ServerInfoFactory for the
        /// SpfVmCloud provider.
        /// </summary>
        private readonly IVConnectRepositoryFactory repositoryFactory;

        public VConnectOperationsProviderFactory(IVConnectRepositoryFactory vconnectRepo)
        {
            repositoryFactory = vconnectRepo;
        }

        /// <summary>
        /// Gets the operation provider.
        /// </summary>
        /// <param name="providerName">Name of the provider.</param>
        /// <returns>IOperationsProvider.</returns>
        public IOperationsProvider GetOperationProvider(string providerName)
        {
            // Fast path: a name already cached, in any casing, returns at once. The lock is
            // released before the name matching below, so each getter takes it again and checks
            // again.
            lock (this.lockObj)
            {
                if (providerName != null && this._operationsProviders.ContainsKey(providerName.ToLower()))
                {
                    return this._operationsProviders[providerName.ToLower()];
                }
            }

            // Checked before any AreEqual call, which keeps s1 non-null there; a null name would
            // otherwise throw inside Equals.
            if (string.IsNullOrEmpty(providerName))
            {
                return GetDefaultOperationsProvider();
            }

            // Each platform accepts two spellings, compared ignoring case: its constant and a
            // fully qualified interface name. For example,
            // 'selbelix.wap.vconnect.public.contracts.ivconnectoperationsprovider' ends at the
            // default provider.
            if (AreEqual(providerName, VConnectCommonConstants.OperationsProviderVConnect) || AreEqual(providerName, "SelbeLix.WAP.VConnect.Public.Contracts.IVConnectOperationsProvider"))
            {
                return GetDefaultOperationsProvider();
            }

            if (AreEqual(providerName, VConnectCommonConstants.OperationsProviderWapWebsite) || AreEqual(providerName, "WAPNC.Custom.Websites.IWebsitesOperationsProvider"))
            {
                return GetWapWebsitesOperationsProvider();
            }

            if (AreEqual(providerName, CommonPlatformConstants.OperationsProviderSpfVmCloud) || AreEqual(providerName, "SelbeLix.WAP.VConnect.Platforms.SpfVmCloud.ISpfVmCloudOperationsProvider"))
            {
                return GetSpfVmCloudOperationsProvider();
            }

            if (AreEqual(providerName, VConnectCommonConstants.OperationsProviderWapAzure) || AreEqual(providerName, "SelbeLix.WAP.VConnect.Platforms.Azure.IAzureOperationsProvider"))
            {
                return GetAzureOperationsProvider();
            }

            // A name that matched none of the four platforms is turned into a type by reflection;
            // the instance, or an exception, comes from HandleSpecificProvider.
            return this.GetSpecificOperationProvider(providerName);
        }

        /// <summary>
        /// Gets the wap websites operations provider.
        /// </summary>
        /// <returns>IOperationsProvider.</returns>
        private IOperationsProvider GetWapWebsitesOperationsProvider()
        {
            lock (this.lockObj)
            {
                var name = VConnectCommonConstants.OperationsProviderWapWebsite.ToLower();

                // Created only on the first request; later calls return the same instance under
                // the constant's lowercased key.
                if (!this._operationsProviders.ContainsKey(name))
                {
                    var operationsProvider = new WapWebsitesOperationsProvider(this.repositoryFactory);
                    this._operationsProviders.Add(name, operationsProvider);
                }

                return this._operationsProviders[name];
            }
        }

        /// <summary>
        /// Gets the spf vm cloud operations provider.
        /// </summary>
        /// <returns>IOperationsProvider.</returns>
        private IOperationsProvider GetSpfVmCloudOperationsProvider()
        {
            lock (this.lockObj)
            {
                var name = CommonPlatformConstants.OperationsProviderSpfVmCloud.ToLower();

                if (!this._operationsProviders.ContainsKey(name))
                {
                    // Unlike the other platform providers, this one also takes the object that
                    // ServerInfoFactory.GetInstance returns for the same repository factory.
                    var operationsProvider = new SpfVmCloudOperationsProvider(this.repositoryFactory,ServerInfoFactory.GetInstance(repositoryFactory));
                    this._operationsProviders.Add(name, operationsProvider);
                }

                return this._operationsProviders[name];
            }
        }

        /// <summary>
        /// Gets the azure operations provider.
        /// </summary>
        /// <returns>IOperationsProvider.</returns>
        private IOperationsProvider GetAzureOperationsProvider()
        {
            lock (this.lockObj)
            {
                var name = VConnectCommonConstants.OperationsProviderWapAzure.ToLower();

                if (!this._operationsProviders.ContainsKey(name))
                {
                    this._operationsProviders.Add(name, new Platforms.Azure.AzureOperationsProvider(this.repositoryFactory));
                }

                return this._operationsProviders[name];
            }
        }

        /// <summary>
        /// Gets the default operations provider.
        /// </summary>
        /// <returns>IOperationsProvider.</returns>
        private IOperationsProvider GetDefaultOperationsProvider()
        {
            lock (this.lockObj)
            {
                // Empty names and both VConnect spellings share this instance, cached under the
                // VConnect constant.
                var name = VConnectCommonConstants.OperationsProviderVConnect.ToLower();

                if (!this._operationsProviders.ContainsKey(name))
                {
                    this._operationsProviders.Add(name, new VConnectOperationsProvider(this.repositoryFactory));
                }

                return this._operationsProviders[name];
            }
        }

        /// <summary>
        /// Gets the specific operation provider.
        /// </summary>
        /// <param name="providerName">Name of the provider.</param>
        /// <returns>IOperationsProvider.</returns>
        private IOperationsProvider GetSpecificOperationProvider(string providerName)
        {
            lock (this.lockObj)
            {
                // HandleSpecificProvider runs inside the lock, so reflection and construction
                // block other lookups. If it throws, nothing is added, and the next request for
                // this name tries again.
                if (!this._operationsProviders.ContainsKey(providerName.ToLower()))
                {
                    this._operationsProviders.Add(providerName.ToLower(), HandleSpecificProvider(providerName));
                }

                return this._operationsProviders[providerName.ToLower()];
            }
        }

        /// <summary>
        /// Handles the specific provider.
        /// </summary>
        /// <param name="providerName">Name of the provider.</param>
        /// <returns>IOperationsProvider.</returns>
        /// <exception cref="System.Exception"></exception>
        private IOperationsProvider HandleSpecificProvider(string providerName)
        {
            // A null result means the name could not be resolved to a provider type.
            // Templates name the platforms' providers by their short type name (typeof(SqlServerOperationsProvider).Name);
            // here they all lie in one library with this factory.
            var providerType = VConnectOperationsProvider.FindLoadableType(typeof(IOperationsProvider), providerName)
                               ?? Utils.GetTypeFromName(providerName, typeof(IOperationsProvider), null);
            // Neither lookup produced a type, so the request fails instead of caching a null
            // entry.
            if (providerType == null)
            {
                throw new Exception($"Operations Provider '{providerName}' is not registered with vConnect. Please register this type and retry the operation.");
            }

            // Constructor choice is ordered: a public constructor taking exactly
            // IVConnectRepositoryFactory wins over a public parameterless one, so a type that has
            // both gets the repository factory.
            var constructor = providerType.GetConstructor(new[] { typeof(IVConnectRepositoryFactory) });
            if (constructor != null)
            {
                return (IOperationsProvider)constructor.Invoke(new object[] { this.repositoryFactory });
            }

            // An empty Type array selects the public parameterless constructor.
            constructor = providerType.GetConstructor(new Type[] { });
            if (constructor != null)
            {
                return (IOperationsProvider)constructor.Invoke(new object[] { });
            }

            // Reached when the type has neither constructor, for example one taking only a string.
            throw new Exception($"Operations Provider '{providerName}' does not have a constructor accepting (new {typeof(IVConnectRepositoryFactory).FullName}) as a parameter. Please use a different type name and retry the operation.");
        }

        /// <summary>
        /// Are equal.
        /// </summary>
        /// <param name="s1">The s1.</param>
        /// <param name="s2">The s2.</param>
        /// <returns></returns>
        private static bool AreEqual(string s1, string s2)
        {
            // Ordinal, case-insensitive comparison, so 'ABC' and 'abc' match. s1 is the caller's
            // name and is non-null because of the empty check in GetOperationProvider.
            return s1.Equals(s2, StringComparison.OrdinalIgnoreCase);
        }
    }

    #endregion //VConnectOperationsProviderFactory
}
