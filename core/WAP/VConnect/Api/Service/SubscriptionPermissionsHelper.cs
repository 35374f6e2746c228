/*
 * Reads and seeds per-subscription command permissions, turns them into the command list shown to
 * tenants, and checks single operations against a cached permission. GetTenantVMOperations loads
 * the subscription's rows in the default category. If there are none, it stores a Visible row for
 * every default command. Otherwise it makes sure ModifyVMMaxIOPerformance is in the list, drops
 * Hide rows and converts the rest. CheckOperationPermission reads through
 * SubscriptionPermissionsCache rather than the repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Common.Cache;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System.Data.Entity;
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.Api.Service
{
    /// <summary>
    /// SubscriptionPermissionsHelper class
    /// </summary>
    public class SubscriptionPermissionsHelper
    {
        /// <summary>
        /// Add new command permissions for a subscription, if the command permissions aren't available
        /// </summary>
        public static EntitityCommandsOut GetTenantVMOperations(IVConnectRepository context, string subscriptionId)
        {
            var subscriptionsPermissions = context.SubscriptionsPermissions;

            // ToList materializes the rows, so the list can be extended in memory below.
            var permissionDetailsList = subscriptionsPermissions.Where(s => s.SubscriptionId == subscriptionId &&
                s.Category == Localized.CommandPermissionsCategoryDefaultValue).ToList();

            // When the default category has no rows for this subscription, the full default set is
            // created and stored.
            if (permissionDetailsList.Count == 0)
            {
                return AddNewCommandPermissions(context, subscriptionId);
            }
            else
            {
                // The command added here goes only into the local list, and no SaveChanges runs on
                // this path. It therefore shows as Visible in the result without a stored row, and
                // its Id is not set.
                AddCommandPermissionifnotExist(Constants.Commands.ModifyVMMaxIOPerformance, permissionDetailsList, subscriptionId);
                return ConvertPermissionDetailsListToEntityCommandOut(permissionDetailsList.Where(
                        details => SubscriptionPermission.Hide != details.Permission).ToList());
            }
        }

        /// <summary>
        /// Matches by exact PermissionName. A name already present, whatever its Permission, leaves
        /// the list unchanged.
        /// </summary>
        private static void AddCommandPermissionifnotExist(string opName, List<SubscriptionPermissionData> permissionDetailsList, string subscriptionId)
        {
            // Add a visible permission for the command if it isn't in the list yet
            if (permissionDetailsList.Select(
                detail => detail.PermissionName).Contains(opName))
            {
                return;
            }
            else
            {
                permissionDetailsList.Add(new SubscriptionPermissionData
                {
                    SubscriptionId = subscriptionId,
                    PermissionName = opName,
                    Permission = SubscriptionPermission.Visible,
                    Category = Localized.CommandPermissionsCategoryDefaultValue
                });
            }
        }

        private static EntitityCommandsOut AddNewCommandPermissions(IVConnectRepository context, string subscriptionId)
        {
            DefaultCommands commandPermissions = new DefaultCommands();
            List<SubscriptionPermissionData> spdlist = new List<SubscriptionPermissionData>();
            foreach (string opName in commandPermissions.DefaultCommandsList)
            {
                var spd = new SubscriptionPermissionData
                {
                    SubscriptionId = subscriptionId,
                    PermissionName = opName,
                    Permission = SubscriptionPermission.Visible,
                    Category = Localized.CommandPermissionsCategoryDefaultValue
                };

                // SaveChanges runs once per command, so each row is stored before the next is
                // added. The entity returned by Add is what goes into the result.
                var per = context.SubscriptionsPermissions.Add(spd);
                context.SaveChanges();
                spdlist.Add(per);
            }

            return ConvertPermissionDetailsListToEntityCommandOut(spdlist);
        }

        /// <summary>
        /// Keeps the input order and maps each row to a CommandDetails with its name, its Id and
        /// the localized long-running command type. An empty list adds no commands.
        /// </summary>
        private static EntitityCommandsOut ConvertPermissionDetailsListToEntityCommandOut(List<SubscriptionPermissionData> permissionDetailsList)
        {
            // Create new EntityCommandOut and add list of command details into it
            EntitityCommandsOut entityCommands = new EntitityCommandsOut();
            foreach (SubscriptionPermissionData permissions in permissionDetailsList)
            {
                // Command details to update command parameters to be displayed on VSK GUI
                CommandDetails commandDetails = new CommandDetails
                {
                    CommandName = permissions.PermissionName,
                    CommandId = permissions.Id,
                    CommandType = Localized.LongRunningOperation
                };

                // Add command details to enitity command out
                entityCommands.EntityCommands.Add(commandDetails);
            }

            // return entity commands object
            return entityCommands;
        }

        /// <summary>
        /// Checks the permission for current operation in the subscription.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="opName">Name of the op.</param>
        /// <exception cref="SelbeLixOpError"></exception>
        public static void CheckOperationPermission(IVConnectRepository context, string subscriptionId, string opName)
        {
            // Only a cached Hide blocks the operation; any other value returns without error.
            if (SubscriptionPermissionsCache.Instance.GetOrFetchItem(context, subscriptionId, opName) == SubscriptionPermission.Hide)
            {
                throw new SelbeLixOpError(string.Format(Localized.SubscriptionPermissionDenied, opName));
            }
        }
    }
}
