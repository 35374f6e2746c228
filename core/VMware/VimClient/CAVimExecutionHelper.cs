/*
 * Keeps a process-wide cache of logged-in VMware VimClient connections, keyed by connection info,
 * and runs caller operations against them with retries. Execute gets a cache item either from
 * GetVimClient or from a fresh connection, then runs the operation. On failure it logs in again,
 * pauses briefly for transient network errors, or returns an error result. GetVimClient retires
 * entries four hours old or older into a disconnect cache and disconnects parked entries after ten
 * minutes. Both caches are static; GetVimClient takes cacheLock before disconnectCacheLock.
 */
using System;
using System.Collections.Generic;
using SelbeLix.WAP.VConnect.DataContracts;
using VMware.Vim;

namespace SelbeLix.VMware.VimClient
{
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Threading;
    using SelbeLix.WAP.VConnect.Public.Contracts;

    using WAP.Common;
    using VimClient = global::VMware.Vim.VimClient;

    public class CAVimExecutionHelper
    {
        /// <summary>
        /// Maps each cache key to its live connection item; static, so shared by every thread and
        /// every connection.
        /// </summary>
        protected static readonly Dictionary<string, CAVimCacheItem> cbCache = new Dictionary<string, CAVimCacheItem>();
        private static readonly object cacheLock = new object();
        /// <summary>
        /// Holds retired items, which are disconnected only once ten minutes have passed since
        /// their RemovedTime.
        /// </summary>
        protected static readonly Dictionary<string, CAVimCacheItem> disconnectCache = new Dictionary<string, CAVimCacheItem>();
        private static readonly object disconnectCacheLock = new object();
        protected static readonly bool isShowStackTraceInUI;
        /// <summary>
        /// Static and changed outside any lock, so failures from all calls and connections add to
        /// one count.
        /// </summary>
        private static int consequtiveFailureCount = 0;
        /// <summary>
        /// Tried in order by Instantiate; the first name that doesn't throw is used.
        /// </summary>
        private static readonly string[] VimClientImplTypeNames = { "VMware.Vim.VimClient", "VMware.Vim.VimClientImpl" };

        static CAVimExecutionHelper()
        {
            // If the setting doesn't parse, TryParse leaves the flag false.
            bool.TryParse(Utils.TryGetAppSetting("ShowStackTraceInUI", "false"), out isShowStackTraceInUI);
        }

        internal static CAVimCacheItem GetVimClient(string key, string name, CAVimClientConnectionInfo args)
        {
            lock (cacheLock)
            {
                var now = DateTime.UtcNow;
                VimClient cachedItem;
                CAVimCacheItem ctx;

                if (cbCache.ContainsKey(key))
                {
                    // Search cbCache for it -> we may not readily find it if we marked it as removed earlier in the RemoveVimClient function

                    CAVimCacheItem cbCacheItem = cbCache[key];
                    // Example: an item created 4 hours 5 minutes ago is retired here and a new
                    // connection is made below.
                    if (cbCacheItem.CreatedTime <= now - TimeSpan.FromHours(4))
                    {
                        // This connection is ancient legacy ; retire it now!
                        cbCacheItem.RemovedTime = now;
                        // If the key is already parked, the earlier parked item is kept and this
                        // one is not added.
                        if (!disconnectCache.ContainsKey(key))
                        {
                            disconnectCache.Add(key, cbCacheItem);
                        }
                        cbCache.Remove(key);
                    }
                    else if (cbCacheItem.Client != null)
                    {
                        return cbCacheItem;
                    }
                }
                lock (disconnectCacheLock)
                {
                    // ToList takes a copy so entries can be removed from the dictionary during the
                    // loop.
                    foreach (var kv_disconnect in disconnectCache.ToList())
                    {
                        // The sweep runs only when a new connection is about to be made, so parked
                        // items can wait longer than ten minutes.
                        if (kv_disconnect.Value.RemovedTime <= now - TimeSpan.FromMinutes(10))
                        {
                            try
                            {
                                // Disconnect errors are ignored; the entry is removed either way.
                                kv_disconnect.Value.Client.Disconnect();
                            }
                            catch (Exception)
                            {
                            }
                            disconnectCache.Remove(kv_disconnect.Key);
                        }
                    }
                }
                // Connect and login run while cacheLock is held, so other callers for any key wait
                // until they finish.
                cachedItem = GetNewVimConnection(name, args);
                ctx = new CAVimCacheItem()
                {
                    Client = cachedItem,
                    CreatedTime = now,
                };
                cbCache.Add(key, ctx);
                return ctx;
            }
        }

        /// <summary>
        /// Function to instantiate a new connection to VCenter
        /// </summary>
        /// <param name="name"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private static VimClient GetNewVimConnection(string name, CAVimClientConnectionInfo args)
        {
            try
            {
                var cachedItem = Instantiate();
                // Login needs an open connection, so Connect must come first.
                cachedItem.Connect(args.Url);
                cachedItem.Login(args.Username, args.Password);
                return cachedItem;
            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace.
                throw;
            }
        }

        private static VimClient Instantiate()
        {
            var assembly = typeof(VimClient).Assembly;
            foreach (var implName in VimClientImplTypeNames)
            {
                try
                {
                    return (global::VMware.Vim.VimClient)assembly.CreateInstance(implName);
                }
                catch
                {
                    // An exception for one name moves on to the next.
                    continue;
                }
            }

            // Reached only when every listed name threw.
            throw new ApplicationException("Couldn't instantiate VimClient Implementation");
        }

        internal static void RemoveVimClient(string key, CAVimCacheItem cb)
        {
            lock (cacheLock)
            {
                // ContainsValue checks that this exact item is still cached, so an item already
                // replaced or retired leaves the cache as it is.
                if (cb != null && cbCache.ContainsValue(cb))
                {
                    cbCache.Remove(key);
                    try
                    {
                        cb.Client.Disconnect();
                    }
                    catch (Exception)
                    {
                        // This object cannnot (presumably) be reused; so just discard it!
                    }
                }
            }
        }

        internal static CAVimClientResult Execute(CAVimClient c, Func<CAVimCacheItem, CAVimClientResult> operation)
        {
            // Counts failed attempts within this call only.
            var retryCount = 0;

            CAVimCacheItem cb = null;
            var connInfo = c.ConnectionInfo;
            var name = connInfo.GetConnectionName();
            var key = connInfo.GetCacheKey();
            var exceptionOccurred = false;

            while (true)
            {
                try
                {
                    if (connInfo.IsUseConnectionCache)
                    {
                        cb = GetVimClient(key, name, connInfo);
                    }
                    else
                    {
                        var cachedItem = GetNewVimConnection(name, connInfo);
                        cb = new CAVimCacheItem()
                        {
                            Client = cachedItem,
                            CreatedTime = DateTime.UtcNow
                        };
                    }

                    return operation(cb);
                }
                catch (Exception ex)
                {
                    exceptionOccurred = true;
                    ++retryCount;
                    // Post-increment: the fifth consecutive failure sees 4, which is greater than
                    // 3, drops the cached client and resets the count.
                    if (consequtiveFailureCount++ > 3)
                    {
                        RemoveVimClient(key, cb);
                        consequtiveFailureCount = 0;   
                    }
                    // The cached client is dropped so the next pass logs in again; after three
                    // retries the fourth failure falls through to the error branch.
                    if (retryCount <= 3 && ex.Message.Contains("not authenticated"))
                    {
                        RemoveVimClient(key, cb);
                        continue;
                    }
                    else if (retryCount <= 3 && IsTransient(ex))
                    {
                        // The same cached item is reused after a 500 ms pause.
                        Thread.Sleep(TimeSpan.FromMilliseconds(500));
                        continue;
                    }
                    else
                    {
                        // Every path that returns an error first drops the cached client, so the
                        // next call connects again.
                        RemoveVimClient(key, cb);

                        // Only an exact message match gets this short error text.
                        if (ex.Message == "Incorrect UserNamePassword")
                        {
                            return CAVimClientResult.GetError("Incorrect UserNamePassword");
                        }
                        else
                        {
                            String errorInfo = "CA VMware VimClient - Caught Exception :  Name : " + ex.GetType().Name + "\nMessage: " + ex.Message;
                            if (isShowStackTraceInUI)
                            {
                                errorInfo = errorInfo + "\nTrace:\n" + ex.StackTrace;
                            }
                            return CAVimClientResult.GetError(errorInfo);
                        }
                    }
                }
                finally
                {
                    // Runs on every pass, including after continue. exceptionOccurred is never set
                    // back to false, so the count resets only when a call succeeds on its first
                    // attempt.
                    if (!exceptionOccurred)
                        consequtiveFailureCount = 0;
                    // Uncached connections are closed after each attempt, whether it succeeded or
                    // not; any error here is ignored, including cb being null after a failed
                    // connect.
                    if (!connInfo.IsUseConnectionCache)
                    {
                        try
                        {
                            cb.Client.Disconnect();
                        }
                        catch
                        { }
                    }
                }
            }
        }

        private static bool IsTransient(Exception ex)
        {
            if (ex is TimeoutException)
                return true;

            var wex = ex as WebException;
            // Only these three statuses, plus TimeoutException above, count as transient.
            return wex != null && new[] { WebExceptionStatus.ConnectionClosed, WebExceptionStatus.Timeout, WebExceptionStatus.RequestCanceled }.Contains(wex.Status);
        }
    }
}
