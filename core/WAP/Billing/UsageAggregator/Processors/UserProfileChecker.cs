/*
 * Deletes stored tenant basic profiles, together with the user's payment profile, for users that
 * WAP no longer returns. DoProcessing fetches the current list from WAP, waiting up to five
 * minutes. ProcessUserProfilesForDeletion then deletes each stored profile whose UserId is not in
 * that list, saving after each one. DoProcessing always returns false, so the base loop makes one
 * pass per scheduled run, and exceptions are logged rather than thrown.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors
{
    internal class UserProfileChecker : BillingJobProcessorBase
    {
        public static readonly string LogSourceName = "UserProfileChecker";
        private readonly UserProfileCheckerSettings settings;
        private readonly NotificationsSettings notificationsSettings;
        public UserProfileChecker(UserProfileCheckerSettings settings,
             NotificationsSettings _notificationsSettings,
            string instanceIdentifier, IStateManager stateManager, IAgentManager agentManager, ISelbeLixBillingRepositoryFactory repoFactory)
            : base(settings, instanceIdentifier, stateManager, agentManager, repoFactory)
        {
            this.settings = settings;
            this.notificationsSettings = _notificationsSettings;
        }
        internal async override Task<bool> DoProcessing()
        {
            try
            {
                //Acquire all User Ids from WAP
                var usersFetchTask = WAPAdminHelper.GetWAPHelper().GetUsersEmailAsync();
                // Wait blocks this thread instead of awaiting. If five minutes pass first, the
                // task is still running and its Status is not RanToCompletion.
                usersFetchTask.Wait(TimeSpan.FromMinutes(5));

                // This check only logs. Execution goes on to Result, which blocks until the task
                // ends and throws an AggregateException if it faulted; that exception is handled
                // by the catch below.
                if (usersFetchTask.Status != TaskStatus.RanToCompletion)
                {
                    Log.WriteError(LogSourceName,
                        "Error fetching User Emails from WAP. Exception: " + usersFetchTask.Exception);
                }

                var userIdsList = usersFetchTask.Result;
                // A null list ends the pass before any comparison, so no profile is deleted. An
                // empty list is not caught here, and every stored profile would then be selected
                // for deletion.
                if (userIdsList == null)
                {
                    Log.WriteInfo(LogSourceName, "Fetching Users in WAP returned null.");
                    return await Task.FromResult(false);
                }

                // Each entry in the fetched list is compared against profile UserId values, so the
                // list must hold those ids for a profile to be kept.
                ProcessUserProfilesForDeletion(userIdsList);
            }
            catch (Exception e)
            {
                var errMessage = string.Format("Exception when processing Users' basic profiles.\n" + "Exception:\n{0}", e);
                Log.WriteError(LogSourceName, errMessage);
            }
            return await Task.FromResult(false);
        }

        private void ProcessUserProfilesForDeletion(List<string> currentUserIdsInWap)
        {
            using (var db = RepoFactory.Create())
            {
                // ToList fixes the set of profiles to delete before any deletion runs on the same
                // repository.
                var profiles = db.GetTenantBasicProfiles()
                    .Where(x => !currentUserIdsInWap.Contains(x.UserId))
                    .ToList();

                if (profiles.Count > 0)
                {
                    string infoMsg = $"Found {profiles.Count} users, whose profile need to be deleted";
                    Log.WriteInfo(LogSourceName, infoMsg);

                    foreach (var profile in profiles)
                    {
                        string profileDeletionLog = $"Deleting Profile of User {profile.UserId} since it no longer exists in WAP. " +
                                                    $"Basic Profile Id: {profile.Id}";
                        Log.WriteInfo(LogSourceName, profileDeletionLog);
                        DeleteUserProfile(profile, db);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the user's basic and payment profiles and saves at once. A failure is logged
        /// with the user and profile id and not rethrown, so the remaining profiles are still
        /// attempted.
        /// </summary>
        private static void DeleteUserProfile(ITenantBasicProfile baiscProfile, ISelbeLixBillingRepository db)
        {
            try
            {
                db.DeleteUserProfileAndPaymentProfileOfUser(baiscProfile.UserId);
                db.SaveChanges();
            } 
            catch (Exception e)
            {
               var errMessage = string.Format("Exception when deleting User Basic Profile for user '{0}'. Basic Profile Id: {1}.\n" +
                    "Exception:\n{2}", 
                    baiscProfile.UserId, baiscProfile.Id, e);
                Log.WriteError(LogSourceName, errMessage);
            }
        }
    }
}
