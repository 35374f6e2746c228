/*
 * Builds a FileShareService for a subscription from the cluster URL, username and password stored
 * on the subscription's file-share connections. CreateFileShareService opens a repository context,
 * gets those settings from GetIsilonSetting, and wraps them in an IsilonFileShareManager.
 * GetIsilonSetting can also be called on its own with any open repository context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.CustomConnection;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.IsilonOneFS;
using SelbeLix.WAP.VConnect.Platforms.IsilonOneFs.Services;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Platforms.IsilonOneFs
{
    public class IsilonRPSetting
    {
        public static FileShareService CreateFileShareService(IVConnectRepositoryFactory repositoryFactory, string subscriptionId, bool isAdmin = false)
        {
            // The context is disposed when this method returns. The settings are read while it is
            // still open, and FileShareService is given the factory, not this context.
            using (var context = repositoryFactory.Create())
            {
                var mana = new IsilonFileShareManager(
                    GetIsilonSetting(context, subscriptionId),
                    "ifs");
                // The same manager instance is passed as both of FileShareService's last two
                // arguments.
                return new FileShareService(
                    repositoryFactory,
                    mana,
                    mana);
            }
        }

        public static IsilonSettingData GetIsilonSetting(IVConnectRepository context, string subscriptionId)
        {
            // The connection query is materialized with ToList before the loop calls
            // GetPlatformConnection on the same context.
            foreach (ISubscriptionConnectionsData connections in context
                .GetSubscriptionConnectionInfos(subscriptionId, ConnectionTypeEnum.FileShare)
                .ToList())
            {
                IConnectionData provider = context.GetPlatformConnection(connections.ConnectionId);
                CustomConnectionIn platform = new CustomConnectionIn(provider);
                // Only connections that are enabled for service requests supply settings;
                // disabled ones are skipped.
                if (provider.IsEnabledForServiceRequests)
                {
                    List<ParamVal> Params = platform.Parameters;
                    // Only the first enabled connection is used. Each field takes the first
                    // parameter whose name matches exactly, with case. If a name is missing,
                    // FirstOrDefault returns null and reading Value throws a
                    // NullReferenceException.
                    return new IsilonSettingData()
                    {
                        OneFSClusterUrl = (from o in Params
                                           where o.Name == "OneFSClusterUrl"
                                           select o).FirstOrDefault().Value,
                        Username = (from o in Params
                                    where o.Name == "Username"
                                    select o).FirstOrDefault().Value,
                        Password = (from o in Params
                                    where o.Name == "Password"
                                    select o).FirstOrDefault().Value
                    };
                }
            }
            // Reached when the subscription has no file-share connection, or when none is
            // enabled for service requests.
            throw new Exception("No Isilon settings were found.");
        }
    }
}
