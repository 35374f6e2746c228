/*
 * Holds the settings for a remote PowerShell endpoint reached over WinRM and manages what is
 * needed to run scripts against it. Init creates a BlockingExecutor, and optionally a
 * ScriptServerRunspacePool, once under a lock; Enqueue binds a script task to this instance and
 * hands it to the executor. GetRunspace and CloseRunspace keep a cache of runspace items per
 * executing thread and host instance, all sharing one lazily built WSManConnectionInfo. Equality
 * and hashing cover most connection settings, and Dispose releases the executor, the pool and the
 * cached runspaces while swallowing non-fatal errors.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Threading;

namespace SelbeLix.WAP.Common.PowerShell
{
    public class ScriptServerInfo : IDisposable
    {
        /// <summary>
        /// Set only at the end of Init while objLock is held; it is also read outside the lock as a
        /// fast path.
        /// </summary>
        private bool isInit;
        /// <summary>
        /// Built by the first GetConnectionInfo call and reused afterwards, so settings changed
        /// later through the public setters do not affect it.
        /// </summary>
        private WSManConnectionInfo connInfo;
        private BlockingExecutor blockingExecutor;
        /// <summary>
        /// Keyed by the thread id, TripleUnderscore and the host instance id; guarded by syncRoot
        /// and set to null by Dispose.
        /// </summary>
        private Dictionary<string, RunspaceCacheItem> runspaceCache = new Dictionary<string, RunspaceCacheItem>();
        /// <summary>
        /// syncRoot guards only runspaceCache, while objLock guards only Init, so building the
        /// executor does not block runspace lookups.
        /// </summary>
        private readonly object syncRoot = new object();
        private readonly object objLock = new object();
        /// <summary>
        /// A null idle timeout becomes 60 seconds. A port of 0 is resolved when the connection info
        /// is built. The executor limits start at 20 threads and 30 queued tasks and only take
        /// effect if changed before Init.
        /// </summary>
        public ScriptServerInfo(
            string remoteServer,
            string remoteUser,
            string remotePassword,
            bool isUseSSL = false,
            int remotePort = 0,
            bool isUse32BitShell = false,
            bool isUseRunspacePool = false,
            int maxRunspacesInPool = 0,
            string remoteRepository = null,
            TimeSpan? connectionIdleTimeout = null)
        {
            this.RemoteServer = remoteServer;
            this.RemoteUser = remoteUser;
            this.RemotePassword = remotePassword;
            this.RemoteRepository = remoteRepository;
            this.IsUseSsl = isUseSSL;
            this.RemotePort = remotePort;
            this.IsUse32BitShell = isUse32BitShell;
            this.IsUseRunspacePool = isUseRunspacePool;
            this.MaxRunspacesInPool = maxRunspacesInPool;
            this.ConnectionIdleTimeout = connectionIdleTimeout ?? TimeSpan.FromSeconds(60);
            this.MaxParallelThreads = 20;
            this.MaxExecutionQueue = 30;
        }

        public bool IsDisposed { get; private set; }
        public ScriptServerRunspacePool ScriptServerRunspacePool { get; private set; }
        public string RemoteServer { get; private set; }
        public string RemoteUser { get; private set; }
        public string RemotePassword { get; private set; }
        public string RemoteRepository { get; private set; }
        public bool IsUseSsl { get; private set; }
        public int RemotePort { get; set; }
        public bool IsUse32BitShell { get; set; }
        public string ServerId { get; set; }
        public TimeSpan? ConnectionIdleTimeout { get; set; }
        public bool IsUseRunspacePool { get; set; }
        public int MaxRunspacesInPool { get; set; }
        public int MaxParallelThreads { get; set; }
        public int MaxExecutionQueue { get; set; }
        /// <summary>
        /// Double-checked, so only the first call's psHostContext is used. The executor is named
        /// after ToString, which includes ServerId as it stands at that moment.
        /// </summary>
        public void Init(PsHost.PsHostContext psHostContext)
        {
            if (isInit)
            {
                return;
            }
            lock (objLock)
            {
                if (isInit)
                {
                    return;
                }
                if (IsUseRunspacePool)
                {
                    ScriptServerRunspacePool = new ScriptServerRunspacePool(this);
                    ScriptServerRunspacePool.Init(psHostContext);
                }
                blockingExecutor = new BlockingExecutor(MaxParallelThreads, MaxExecutionQueue, this.ToString());
                blockingExecutor.Init();
                isInit = true;
            }
        }
        /// <summary>
        /// Unbound tasks are claimed by this instance. A task bound elsewhere is rejected by
        /// reference comparison, since this class does not overload ==, so even an Equals-equal
        /// instance is refused. Init runs lazily with the task's host context.
        /// </summary>
        public QueuedExecutionTask Enqueue(ScriptExecutionTask scriptOp,
            CancellationTokenSource cancellationTokenSource = null)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ScriptServerInfo");
            }
            if (scriptOp.ServerInfo == null)
            {
                scriptOp.ServerInfo = this;
            }
            else if (scriptOp.ServerInfo != this)
            {
                throw new Exception("Script operation is registered with a different server");
            }
            Init(scriptOp.CurrentPsHostContext);
            return blockingExecutor.Enqueue(scriptOp, cancellationTokenSource);
        }
        /// <summary>
        /// The idle timeout is converted to milliseconds, so 60 seconds becomes 60000. The result
        /// is null when RemoteServer is null or empty, and in that case it is not cached.
        /// </summary>
        public WSManConnectionInfo GetConnectionInfo()
        {
            if (connInfo == null)
            {
                connInfo = GetConnectionInfo(this.RemoteServer, this.RemoteUser, this.RemotePassword,
                    this.IsUseSsl, this.RemotePort, this.IsUse32BitShell);
                if (connInfo != null)
                {
                    if (this.ConnectionIdleTimeout.HasValue)
                    {
                        connInfo.IdleTimeout = (int)this.ConnectionIdleTimeout.Value.TotalMilliseconds;
                    }
                }
            }
            return connInfo;
        }
        /// <summary>
        /// Opens and disposes a throwaway runspace to prove that the server and credentials work.
        /// Any exception message is returned through message; an empty server name returns false
        /// with message left null.
        /// </summary>
        public static bool IsValid(
            string serverName, string userName, string password, bool isUseSSL,
            int remotePort, bool isUse32BitShell, out string message)
        {
            message = null;
            try
            {
                var connInfo = GetConnectionInfo(serverName, userName, password, isUseSSL,
                    remotePort, isUse32BitShell);
                if (connInfo == null)
                {
                    return false;
                }
                using (var runspace = RunspaceFactory.CreateRunspace(connInfo))
                {
                    runspace.Open();
                    return true;
                }
            }
            catch (Exception e)
            {
                message = e.Message;
                return false;
            }
        }
        /// <summary>
        /// Port rule: zero or a negative value becomes 5985, the standard WinRM HTTP port, and with
        /// SSL a 5985 becomes 5986, the HTTPS port. Example: SSL with port 0 gives 5985 and then
        /// 5986, while SSL with 8443 stays 8443. Authentication uses Negotiate, and compression is
        /// enabled.
        /// </summary>
        public static WSManConnectionInfo GetConnectionInfo(
            string serverName, string userName, string password, bool isUseSSL,
            int remotePort, bool isUse32BitShell)
        {
            if (string.IsNullOrEmpty(serverName))
            {
                return null;
            }
            var shellUri = isUse32BitShell
                ? CommonStrings.PowershellV132BitShellUri
                : CommonStrings.PowershellV1ShellUri;
            var securePassword = new SecureString();
            foreach (var p in password.ToCharArray())
            {
                securePassword.AppendChar(p);
            }
            var newCredential = new PSCredential(userName, securePassword);
            if (remotePort <= 0)
            {
                remotePort = 5985;
            }
            if (isUseSSL)
            {
                if (remotePort == 5985)
                {
                    remotePort = 5986;
                }
            }
            var connInfo =
                new WSManConnectionInfo(isUseSSL,
                    serverName, remotePort, CommonStrings.DefaultWinRmAppName, shellUri, newCredential);
            connInfo.AuthenticationMechanism = AuthenticationMechanism.Negotiate;
            connInfo.UseCompression = true;
            return connInfo;
        }
        /// <summary>
        /// The thread id comes from the executing task's thread, not the calling one. A null host
        /// context leaves the instance part of the key empty. Entries are created and read under
        /// the lock.
        /// </summary>
        public Runspace GetRunspace(ExecutionInfo executionInfo, PsHost.PsHostContext psHostContext)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ScriptServerInfo");
            }
            var threadId = executionInfo.RunningThread.ManagedThreadId;
            var key = threadId + CommonStrings.TripleUnderscore + psHostContext?.InstanceId;
            RunspaceCacheItem cacheItem;
            lock (syncRoot)
            {
                if (!this.runspaceCache.TryGetValue(key, out cacheItem))
                {
                    cacheItem = new RunspaceCacheItem(threadId);
                    this.runspaceCache[key] = cacheItem;
                }
            }
            // Called after syncRoot is released, so creating or checking a runspace for one key
            // does not hold the cache lock.
            return cacheItem.CheckAndGetRunspace(GetConnectionInfo(), psHostContext);
        }
        /// <summary>
        /// Uses the same key formula as GetRunspace, so it must receive an executionInfo on the
        /// same running thread and the same host context to find the entry. The entry is removed in
        /// finally even when Dispose throws, and a fatal exception still propagates after removal.
        /// </summary>
        public void CloseRunspace(ExecutionInfo executionInfo, PsHost.PsHostContext psHostContext)
        {
            if (IsDisposed)
            {
                return;
            }
            var key = executionInfo.RunningThread.ManagedThreadId + CommonStrings.TripleUnderscore + psHostContext?.InstanceId;
            lock (syncRoot)
            {
                if (this.runspaceCache.ContainsKey(key))
                {
                    try
                    {
                        this.runspaceCache[key].Dispose();
                    }
                    catch (Exception e)
                    {
                        if (e.IsFatal())
                        {
                            throw;
                        }
                    }
                    finally
                    {
                        this.runspaceCache.Remove(key);
                    }
                }
            }
        }
        /// <summary>
        /// The executor created in Init is named with this value.
        /// </summary>
        public override string ToString()
        {
            return this.RemoteServer + CommonStrings.DoubleUnderscore + this.RemoteUser + CommonStrings.DoubleUnderscore +
                   this.ServerId;
        }

        /// <summary>
        /// Compares strings ordinally with case sensitivity. RemoteRepository, MaxParallelThreads
        /// and MaxExecutionQueue are excluded, and GetHashCode uses the same fields. Several of
        /// these fields have public setters, so changing one while the instance is a dictionary or
        /// set key makes the entry unfindable.
        /// </summary>
        protected bool Equals(ScriptServerInfo other)
        {
            return string.Equals(RemoteServer, other.RemoteServer) && string.Equals(RemoteUser, other.RemoteUser)
                && string.Equals(RemotePassword, other.RemotePassword)
                && string.Equals(ServerId, other.ServerId)
                && IsUseSsl == other.IsUseSsl && IsUse32BitShell == other.IsUse32BitShell
                && IsUseRunspacePool == other.IsUseRunspacePool
                && ConnectionIdleTimeout == other.ConnectionIdleTimeout
                && MaxRunspacesInPool == other.MaxRunspacesInPool && RemotePort == other.RemotePort;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requiring identical runtime types means a subclass instance never equals a base
            // instance, even with the same settings.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((ScriptServerInfo)obj);
        }
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (RemoteServer != null ? RemoteServer.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (RemoteUser != null ? RemoteUser.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (RemotePassword != null ? RemotePassword.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (ServerId != null ? ServerId.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ RemotePort;
                hashCode = (hashCode * 397) ^ IsUseRunspacePool.GetHashCode();
                hashCode = (hashCode * 397) ^ ConnectionIdleTimeout.GetHashCode();
                hashCode = (hashCode * 397) ^ MaxRunspacesInPool.GetHashCode();
                hashCode = (hashCode * 397) ^ IsUseSsl.GetHashCode();
                hashCode = (hashCode * 397) ^ IsUse32BitShell.GetHashCode();
                return hashCode;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Releases the executor first, then the runspace pool, then every cached runspace item,
        /// each in its own try so that a non-fatal failure does not stop the rest. IsDisposed is
        /// set in finally, even on the early return when disposing is false and even when a fatal
        /// exception escapes.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (IsDisposed)
                {
                    return;
                }
                if (!disposing)
                {
                    return;
                }
                if (blockingExecutor != null)
                {
                    try
                    {
                        blockingExecutor.Dispose();
                    }
                    catch (Exception e)
                    {
                        if (e.IsFatal())
                        {
                            throw;
                        }
                    }
                }
                if (ScriptServerRunspacePool != null)
                {
                    try
                    {
                        ScriptServerRunspacePool.Dispose();
                    }
                    catch (Exception e)
                    {
                        if (e.IsFatal())
                        {
                            throw;
                        }
                    }
                    ScriptServerRunspacePool = null;
                }
                if (this.runspaceCache != null)
                {
                    foreach (var item in this.runspaceCache.Values)
                    {
                        try
                        {
                            item.Dispose();
                        }
                        catch (Exception e)
                        {
                            if (e.IsFatal())
                            {
                                throw;
                            }
                        }
                    }
                    this.runspaceCache = null;
                }
            }
            finally
            {
                this.IsDisposed = true;
            }
        }
    }
}
