/*
 * Logs errors, info and warnings through the agent manager when one is supplied, and through the
 * static Log otherwise. Any exception thrown while logging is swallowed unless IsFatal flags it.
 * Because these are extension methods, they can be called on a null agentManager reference, and
 * that is the case that selects the static Log path.
 */
using System;

using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;

namespace SelbeLix.WAP.Billing.UsageAggregator
{
    public static class AgentExtensions
    {
        /// <summary>
        /// Passing a null agentManager is a supported input, not an error; the message and args go
        /// unchanged to whichever logger is chosen.
        /// </summary>
        public static void SafeLogError(this IAgentManager agentManager, string component, string message, params object[] args)
        {
            try
            {
                if (agentManager != null)
                {
                    agentManager.LogError(component, message, args);
                }
                else
                {
                    Log.WriteError(component, message, args);
                }
            }
            catch (Exception ex)
            {
                // A bare throw keeps the original stack for fatal exceptions; every other failure
                // is dropped, so the caller carries on as if the log line had been written.
                if (ex.IsFatal())
                {
                    throw;
                }
            }
        }

        public static void SafeLogInfo(this IAgentManager agentManager, string component, string message, params object[] args)
        {
            try
            {
                if (agentManager != null)
                {
                    agentManager.LogInfo(component, message, args);
                }
                else
                {
                    Log.WriteInfo(component, message, args);
                }
            }
            catch (Exception ex)
            {
                if (ex.IsFatal())
                {
                    throw;
                }
            }
        }

        public static void SafeLogWarning(this IAgentManager agentManager, string component, string message, params object[] args)
        {
            try
            {
                if (agentManager != null)
                {
                    agentManager.LogWarning(component, message, args);
                }
                else
                {
                    Log.WriteWarning(component, message, args);
                }
            }
            catch (Exception ex)
            {
                if (ex.IsFatal())
                {
                    throw;
                }
            }
        }
    }
}
