/*
 * Keeps a process-wide registry of PerDbAggregatorAgentContext objects, one per database key,
 * created lazily from either a repository factory or a DatabaseSetting. The price-cache and
 * subscription-mapping accessors only fetch the context for the database and read its properties;
 * those getters build the caches on first use. Initialize attaches an agent manager and loads
 * feature and subscription data. Until it has run for a database, HeartBeat does nothing for it.
 * Both GetContext overloads share Contexts, so any key they produce reaches the same entry.
 */
using System;
using System.Collections.Generic;
using System.Net;

using Microsoft.WindowsAzure.Server.AdminManagement;

using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Common;

using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.Persistence.Sql.Logic;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;

namespace SelbeLix.WAP.Billing.UsageAggregator
{
    internal static class AggregatorAgentContext
    {
        public static readonly string LogSourceName = "BillingExecutionContext";
 
        /// <summary>
        /// Only Add runs under InitLock; ContainsKey and the indexer read the dictionary without
        /// the lock.
        /// </summary>
        public static Dictionary<string, PerDbAggregatorAgentContext> Contexts = new Dictionary<string, PerDbAggregatorAgentContext>();
        public static object InitLock = new object();

        public static PerDbAggregatorAgentContext GetContext(ISelbeLixBillingRepositoryFactory repoFactory)
        {
            // Two factories that return the same key share one context, and with it one set of
            // caches.
            var dbKey = repoFactory.GetDbKey();
            if (!Contexts.ContainsKey(dbKey))
            {
                lock (InitLock)
                {
                    // The check is repeated inside the lock so that two threads that both passed
                    // the outer check add only one entry. Without it, the second Add would throw
                    // on the duplicate key.
                    if (!Contexts.ContainsKey(dbKey))
                    {
                        Contexts.Add(dbKey, new PerDbAggregatorAgentContext(repoFactory));
                    }
                }
            }

            return Contexts[dbKey];
        }

        public static PerDbAggregatorAgentContext GetContext(DatabaseSetting dbSetting)
        {
            var dbKey = dbSetting.GetDbKey();
            if (!Contexts.ContainsKey(dbKey))
            {
                lock (InitLock)
                {
                    if (!Contexts.ContainsKey(dbKey))
                    {
                        // A factory is built only when the key is new; an existing context keeps
                        // the factory it was created with.
                        var repoFactory = new CABillingRepoFactory(dbSetting);
                        Contexts.Add(dbKey, new PerDbAggregatorAgentContext(repoFactory));
                    }
                }
            }

            return Contexts[dbKey];
        }
        
        public static MeteredResourcePriceCache GetPriceCache(DatabaseSetting dbSetting)
        {
            return GetContext(dbSetting).PriceCache;
        }
     
        public static MeteredResourcePriceCache GetPriceCache(ISelbeLixBillingRepositoryFactory repoFactory)
        {
            return GetContext(repoFactory).PriceCache;
        }

        public static SubscriptionMappingCache GetSubscriptionMappingCache(DatabaseSetting dbSetting)
        {
            return GetContext(dbSetting).SubscriptionMappingCacheData;
        }
        
        public static SubscriptionMappingCache GetSubscriptionMappingCache(ISelbeLixBillingRepositoryFactory repoFactory)
        {
            return GetContext(repoFactory).SubscriptionMappingCacheData;
        }

        /// <summary>
        /// Called to initialize billing context data. This can be called multiple times - but the initialization 
        /// will happen on the first call. This is a blocking call.
        /// </summary>
        public static void Initialize(ISelbeLixBillingRepositoryFactory repoFactory, IAgentManager agentManager, bool isWapDeployment = true)
        {
            // Each call replaces the agent manager and rereads the feature flag, while the
            // subscription cache only gains ids it does not yet hold.
            PerDbAggregatorAgentContext context = GetContext(repoFactory);
            context.AgentManager = agentManager;
            context.InitFeatures();
            context.InitializeSubscriptionCache(isWapDeployment);
        }

        #region IAgentManager wrapper

        internal static void HeartBeat(ISelbeLixBillingRepositoryFactory repoFactory, string componentId, bool isMaster = true, string message = null)
        {
            PerDbAggregatorAgentContext context = GetContext(repoFactory);
            // No agent manager means Initialize has not run for this database, or ran with null;
            // the heartbeat is then skipped silently.
            if (context.AgentManager == null)
                return;

            context.AgentManager.HeartBeat(new AgentComponentHeartbeatInfo
            {
                ComponentId = componentId,
                ComputerName = Dns.GetHostName(),
                IsMaster = isMaster,
                Message = message,
                Timestamp = DateTime.UtcNow
            });
        }
        #endregion

   }
}
