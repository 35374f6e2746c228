/*
 * Builds and caches ScriptServerInfo objects that describe the remote PowerShell hosts used for
 * vSphere PowerCLI and Veeam scripts. Both public entry points derive a cache key from the context
 * key, machine, user, an optional repository and the shell bitness. Under one shared lock, they
 * either return the cached entry or create one, taking runtime limits from app settings. A cached
 * entry is reused only while its password, SSL flag, port and bitness match the caller's.
 * Otherwise it is disposed and evicted, and the call fails, so the next call builds a fresh entry.
 */
using System;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.VConnect.DataContracts.Veeam;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Persistence.Sql;

namespace SelbeLix.WAP.VConnect.Common
{
    internal class ServerInfoCreator
    {
        /// <summary>
        /// A 32-bit shell is the default; bitness is part of the key, so 32-bit and 64-bit requests
        /// get separate entries.
        /// </summary>
        public static ScriptServerInfo GetVSpherePowerCLIServerInfo(IAdditionalConfigSettings adsettings, string contextKey, bool isUse32BitShell = true)
        {
            Validate(adsettings);

            var appSettings = GetAppSettings();

            // The password is not in the key; a changed password is caught by the match check in
            // GetScriptServerInfoFromCache.
            var scriptServerCacheKey = GetScriptServerCacheKey(adsettings.VSpherePowerShellMachineName, adsettings.VSpherePowerShellUserName, contextKey, null, isUse32BitShell);
            ScriptServerInfo scriptServerInfo;

            // Lookup, creation and insert share one lock so two threads cannot add the same key,
            // which Dictionary.Add would reject with an exception.
            lock (_scriptServerInfoCacheLock)
            {
                if (_scriptServerInfoCache.ContainsKey(scriptServerCacheKey))
                {
                    return GetScriptServerInfoFromCache(scriptServerCacheKey, adsettings.VSpherePowerShellPassword,
                        adsettings.VSpherePowerShellIsUseSSL, adsettings.VSpherePowerShellPort, isUse32BitShell);
                }

                scriptServerInfo = new ScriptServerInfo(adsettings.VSpherePowerShellMachineName,
                    adsettings.VSpherePowerShellUserName, adsettings.VSpherePowerShellPassword,
                    adsettings.VSpherePowerShellIsUseSSL, adsettings.VSpherePowerShellPort, isUse32BitShell,
                    appSettings.IsRunspacePoolingEnabled, appSettings.MaxRunspacesPerPool)
                {
                    ServerId = "VMWARE",
                    MaxParallelThreads = appSettings.MaxParallelThreads,
                    MaxExecutionQueue = appSettings.MaxExecutionQueue

                };

                _scriptServerInfoCache.Add(scriptServerCacheKey, scriptServerInfo);

                return _scriptServerInfoCache[scriptServerCacheKey];
            }
        }

        /// <summary>
        /// Veeam entries always use a 64-bit shell and add the backup repository to the key, so one
        /// server and user with two repositories get two entries.
        /// </summary>
        public static ScriptServerInfo GetVeeamServerInfo(VeeamBackupConnectionIn bc, string contextKey)
        {
            if (bc == null)
            {
                throw new SelbeLixOpError("Unable to load Veeam Connections. Please contact Administrator");
            }

            var appSettings = GetAppSettings();

            var scriptServerCacheKey = GetScriptServerCacheKey(bc.BackupServerName, bc.BackupUserName, contextKey, bc.BackupRepository, false);
            lock (_scriptServerInfoCacheLock)
            {
                if (_scriptServerInfoCache.ContainsKey(scriptServerCacheKey))
                {
                    return GetScriptServerInfoFromCache(scriptServerCacheKey, bc.BackupPassword, bc.BackupServerIsUseSSL, bc.BackupServerPort, false);
                }
                var scriptServerInfo = new ScriptServerInfo(bc.BackupServerName, bc.BackupUserName,
                    bc.BackupPassword, bc.BackupServerIsUseSSL, bc.BackupServerPort, false
                    , appSettings.IsRunspacePoolingEnabled, appSettings.MaxRunspacesPerPool, bc.BackupRepository)
                {
                    ServerId = "VEEAM",
                    MaxParallelThreads = appSettings.MaxParallelThreads,
                    MaxExecutionQueue = appSettings.MaxExecutionQueue
                };

                _scriptServerInfoCache.Add(scriptServerCacheKey, scriptServerInfo);

                return _scriptServerInfoCache[scriptServerCacheKey];
            }
        }

        /// <summary>
        /// Both callers hold _scriptServerInfoCacheLock while this runs, which covers the read, the
        /// eviction and the dispose.
        /// </summary>
        static ScriptServerInfo GetScriptServerInfoFromCache(string key, string password, bool isUseSsl, int remotePort, bool isUse32BitShell = true)
        {
            var scriptServerInfo = _scriptServerInfoCache[key];

            // Example: an entry cached with port 5985 but requested with port 5986 fails this
            // check and is evicted.
            var isSuccess = (scriptServerInfo.RemotePassword == password &&
                    scriptServerInfo.IsUseSsl == isUseSsl &&
                    scriptServerInfo.RemotePort == remotePort &&
                    scriptServerInfo.IsUse32BitShell == isUse32BitShell);

            if (isSuccess)
                return scriptServerInfo;

            // Non-fatal disposal errors are swallowed; fatal ones are logged and rethrown.
            try
            {
                scriptServerInfo.Dispose();
            }
            catch (Exception e)
            {
                if (e.IsFatal())
                {
                    EventLogLogger.LogError($"Exception disposing the Cached Server Info. Exception:{e.Message}");
                    throw;
                }
            }
            finally
            {
                // The finally block runs whether or not Dispose succeeded, so the mismatched entry
                // is always removed before SelbeLixOpError.Throw is called with a retry message.
                const string msg = "The Cached Info of the server didnot match with the saved server info. Please try again.";
                _scriptServerInfoCache.Remove(key);
                SelbeLixOpError.Throw(msg);
            }

            return scriptServerInfo;
        }

        /// <summary>
        /// Rereads the four app settings on each call, passing the constants below (pooling off, 20
        /// runspaces, 20 threads, queue of 20) as fallbacks.
        /// </summary>
        private static IsRunspacePoolingEnabledParams GetAppSettings()
        {
            const bool defaultIsRunspacePoolingEnabled = false;
            const int defaultMaxRunspacesPerPool = 20;
            const int defaultMaxParallelThreads = 20;
            const int defaultMaxExecutionQueue = 20;

            return new IsRunspacePoolingEnabledParams
            {
                IsRunspacePoolingEnabled = Utils.TryGetAppSetting("IsRunspacePoolingEnabled").TryParseBool(defaultIsRunspacePoolingEnabled),
                MaxRunspacesPerPool = Utils.TryGetAppSetting("MaxRunspacesPerPool").TryParseInt(defaultMaxRunspacesPerPool),
                MaxParallelThreads = Utils.TryGetAppSetting("MaxParallelThreads").TryParseInt(defaultMaxParallelThreads),
                MaxExecutionQueue = Utils.TryGetAppSetting("MaxExecutionQueue").TryParseInt(defaultMaxExecutionQueue)
            };
        }

        static void Validate(IAdditionalConfigSettings pss)
        {
            if (pss == null)
            {
                throw new SelbeLixOpError("Unable to load additional settings. Please contact Administrator");
            }
        }

        /// <summary>
        /// Example: context "ctx", machine "m1", user "u", no suffix and 32-bit give
        /// "ctx-m1-u-True"; adding suffix "repo" with 64-bit gives "ctx-m1-u-repo-False".
        /// </summary>
        static string GetScriptServerCacheKey(string machineName, string userName, string contextKey, string contextSuffix = null, bool isUse32BitShell = true)
        {
            return string.IsNullOrEmpty(contextSuffix) ? $"{contextKey}-{machineName}-{userName}-{isUse32BitShell}" : $"{contextKey}-{machineName}-{userName}-{contextSuffix}-{isUse32BitShell}";
        }

        /// <summary>
        /// Shared by all callers in the process and guarded by _scriptServerInfoCacheLock; within
        /// this class, only a mismatch in GetScriptServerInfoFromCache removes an entry.
        /// </summary>
        static System.Collections.Generic.Dictionary<string, ScriptServerInfo> _scriptServerInfoCache = new System.Collections.Generic.Dictionary<string, ScriptServerInfo>();
        static object _scriptServerInfoCacheLock = new object();

    }

    /// <summary>
    /// Carries the runtime limits read by GetAppSettings into each new ScriptServerInfo.
    /// </summary>
    class IsRunspacePoolingEnabledParams
    {
        public bool IsRunspacePoolingEnabled { get; set; }
        public int MaxRunspacesPerPool { get; set; }
        public int MaxParallelThreads { get; set; }
        public int MaxExecutionQueue { get; set; }
    }
}
