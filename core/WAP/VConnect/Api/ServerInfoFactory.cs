using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.Veeam;
using SelbeLix.WAP.VConnect.Platforms.Common.ConfigSetting;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.Api
{
    /// <summary>
    /// One factory is kept per context key, and each factory caches script-server sessions per
    /// platform behind its own lock.
    /// </summary>
    public class ServerInfoFactory : IServerInfoFactory
    {
        private static object _instanceCacheLock = new object();

        /// <summary>
        /// Shared across all threads; it must only be read or changed while holding
        /// _instanceCacheLock.
        /// </summary>
        private static Dictionary<string, ServerInfoFactory> InstanceCache = new Dictionary<string, ServerInfoFactory>();
        private readonly IVConnectRepositoryFactory _repositoryFactory;
        private IVConnectRepository _context;

        private ScriptServerInfo _vSpherePowerCLIServerInfo;
        private ScriptServerInfo _backupServerInfo;
        private ScriptServerInfo _spfServerInfo;

        private readonly object _vSphereInitLock = new object();
        private readonly object _backupInitLock = new object();
        private readonly object _spfInitLock = new object();

        public IVConnectRepository Context
        {
            get
            {
                // Recreated lazily if the context has been cleared.
                if (_context == null)
                {
                    _context = _repositoryFactory.Create();
                }
                return _context;
            }
        }

        #region Initialization

        private delegate ScriptServerInfo GetInfoFunc(IAdditionalConfigSettings additionalSettings, string contextKey, bool isUse64BitShell = true);

        private ServerInfoFactory(IVConnectRepositoryFactory repositoryFactory)
        {
            _repositoryFactory = repositoryFactory;
            _context = repositoryFactory.Create();
        }

        private ServerInfoFactory(IVConnectRepository context)
        {
            // Built from an outside context, _repositoryFactory stays null, so this factory never
            // disposes that context, and Context will throw if the context is ever nulled.
            _context = context;
        }

        /// <summary>
        /// Whichever overload first uses a key decides how that cached instance was built; later
        /// calls with the other argument type get the existing one.
        /// </summary>
        public static ServerInfoFactory GetInstance(IVConnectRepositoryFactory repositoryFactory)
        {
            var key = repositoryFactory.ContextKey;
            lock (_instanceCacheLock)
            {
                if (!InstanceCache.ContainsKey(key))
                {
                    InstanceCache.Add(key, new ServerInfoFactory(repositoryFactory));
                }

                return InstanceCache[key];
            }
        }

        public static ServerInfoFactory GetInstance(IVConnectRepository context)
        {
            var key = context.ContextKey;
            lock (_instanceCacheLock)
            {
                if (!InstanceCache.ContainsKey(key))
                {
                    InstanceCache.Add(key, new ServerInfoFactory(context));
                }

                return InstanceCache[key];
            }
        }

        #endregion

        private IAdditionalConfigSettings DefaultAddSettings
        {
            get
            {
                return Context.GetAdditionalSettings();
            }
        }


        #region Member Functions

        public string ScriptsBaseDir
        {
            get
            {
                return Context.GetAdditionalSettings().ScriptsFolder;
            }
        }

        public ScriptServerInfo GetServerInfo()
        {
            return GetVSpherePowerCLIServerInfo(null);
        }

        public ScriptServerInfo GetVSpherePowerCLIServerInfo(IAdditionalConfigSettings additionalSettingsObj, bool isUse32BitShell = true)
        {
            IAdditionalConfigSettings settings = additionalSettingsObj ?? DefaultAddSettings;
            return GetScriptServerInfoInternal(ref _vSpherePowerCLIServerInfo,
                                                ServerInfoCreator.GetVSpherePowerCLIServerInfo,
                                                settings, _vSphereInitLock, isUse32BitShell);
        }

        public ScriptServerInfo GetVeeamServerInfo(int backupConnectionId)
        {
            // If no connection matches, config is null and that null is handed to
            // VeeamBackupConnectionIn.
            var config = Context.PlatformConnections.FirstOrDefault(pc => pc.ConnectionId == backupConnectionId);

            var conn = new VeeamBackupConnectionIn(config);
            return GetVeeamServerInfo(conn);
        }

        /// <summary>
        /// Veeam sessions are created on every call and are not cached, unlike the vSphere session.
        /// </summary>
        public ScriptServerInfo GetVeeamServerInfo(VeeamBackupConnectionIn backupConn)
        {
            IVConnectRepository ownedContext = null;
            try
            {
                if (_repositoryFactory != null)
                {
                    ownedContext = _repositoryFactory.Create();
                }
                return ServerInfoCreator.GetVeeamServerInfo(backupConn, (ownedContext ?? this.Context).ContextKey);
            }
            finally
            {
                //NOTE:Only dispose RepositoryContext.
                //     If this factory is created from IVConnectRepositoryFactory, we have created the connection we are disposing
                //     If not, we should not close the connection as we are not creating it.
                if (ownedContext != null)
                {
                    ownedContext.Dispose();
                }
            }
        }

        /// <summary>
        /// The field is passed by ref so one helper can check, reset and fill whichever cached
        /// session belongs to the caller.
        /// </summary>
        private ScriptServerInfo GetScriptServerInfoInternal(ref ScriptServerInfo serverInfo, GetInfoFunc getInfoFunc, IAdditionalConfigSettings additionalSettings, object initLock, bool isUse32BitShell = true)
        {
            try
            {
                if (serverInfo != null)
                {
                    //if the serverInfo is already disposed, create a new one
                    if (serverInfo.IsDisposed || serverInfo.IsUse32BitShell != isUse32BitShell)
                    {
                        serverInfo = null;
                    }
                }
            }
            catch (System.ObjectDisposedException)
            {
                serverInfo = null;
            }


            // Fast path without locking when a live session already exists.
            if (IsValid(serverInfo))
                return serverInfo;

            lock (initLock)
            {
                //second check in lock for thread safety optimization
                //the second thread which comes in with the same isUse32BitShell should come in this block after the first thread is done with
                //creating the serverInfo. So, it can find the previously initialized serverInfo here
                if (!IsValid(serverInfo))
                {
                    serverInfo = getInfoFunc(additionalSettings, this.Context.ContextKey, isUse32BitShell);//note-no need to pass repositoryFactory as each factory has one instance of IVConnectRepositoryFactory, which will get used to create script server info
                }

            }

            return serverInfo;
        }

        private static bool IsValid(ScriptServerInfo serverInfo)
        {
            return serverInfo != null && !serverInfo.IsDisposed;
        }


        public void Cleanup()
        {
            CleanupInternal(_backupInitLock, ref _backupServerInfo);
            CleanupInternal(_vSphereInitLock, ref _vSpherePowerCLIServerInfo);
            CleanupInternal(_spfInitLock, ref _spfServerInfo);
        }

        /// <summary>
        /// Disposal happens under the same lock as creation, so a session cannot be disposed while
        /// another thread is building it.
        /// </summary>
        private static void CleanupInternal(object initLock, ref ScriptServerInfo serverInfo)
        {
            lock (initLock)
            {
                try
                {
                    // Returning here inside the try still releases the lock, since lock always
                    // exits its monitor.
                    if (serverInfo == null || serverInfo.IsDisposed)
                        return;
                    serverInfo.Dispose();
                    serverInfo = null;
                }
                catch (System.Exception)
                {
                    //catching any exceptions thrown while disposing the info
                    //as we are intentionally setting the info to null.
                    //The new call to this factory for that platform should return a newly initialized object
                    serverInfo = null;
                }
            }
        }
        #endregion
    }
}
