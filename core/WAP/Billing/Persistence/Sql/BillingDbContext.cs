/*
 * Serves as the Entity Framework context behind many repository interfaces: agent commands,
 * heartbeats, logs and status, Azure Pack subscription records, and per-user credit balances with
 * their audit log. Write methods only add or change tracked entities, so nothing reaches the
 * database until SaveChanges runs on the same context instance. Credit listings depend on
 * GetUserIdList, which sorts subscription admins into active and deleted sets. Those sets decide
 * who gets a remaining-credit figure, who is flagged with the deleted suffix in display names, and
 * who may receive new credits.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Dynamic.Core;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Contracts.Repository;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.Persistence.Sql.Data.Agent;
using SelbeLix.WAP.Billing.Persistence.Sql.Data.Usage;
using SelbeLix.Payment.Persistence.Sql;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.Infra.Operations.Persistence.Sql;
using SelbeLix.Csp.Persistence.Sql;
using Microsoft.WindowsAzure.Management.Models;

namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    public partial class BillingDbContext : DbContext,
        SelbeLix.WAP.Billing.Common.Agent.IAgentRepository,
        SelbeLix.WAP.Billing.Common.Contracts.IRepository,
        SelbeLix.Csp.Persistence.Sql.ICspRepository,
        SelbeLix.WAP.Billing.Common.Contracts.IBasePricingMappingRepository,
        SelbeLix.Infra.Operations.Persistence.Sql.IOperationsDBContext,
        SelbeLix.WAP.Billing.Common.Contracts.Repository.ITenantProfileRepository,
        SelbeLix.Payment.Persistence.Sql.IPaymentRepository,
        SelbeLix.WAP.Billing.Common.Contracts.IPricingRepository,
        SelbeLix.WAP.Billing.Common.Contracts.IUsageRepository,
        IBillingDbContext,
        SelbeLix.WAP.Billing.Common.ISelbeLixBillingRepository,
        SelbeLix.WAP.Billing.Common.Contracts.IStateManagerPersistenceProvider,
        SelbeLix.WAP.Billing.Common.Contracts.IUsageCreditsRepository,
        SelbeLix.WAP.Billing.Common.IUsageAlertsAndNotifiationsRepository
    {
        /// <summary>
        /// Appended to display names of deleted users in ListUserCredits and stripped again in
        /// AddUserCredit, so a display name passed back still matches the stored UserId; the
        /// leading space is part of the match.
        /// </summary>
        public const string deletedUserNameSuffix = " (Inactive/Deleted)";

        #region Agent

        #region Agent Repository

        #region Commands

        public DbSet<AgentCommandData> AgentCommands { get; set; }

        public IAgentCommandData AddAgentCommand(IAgentCommandData command)
        {
            // Returns the entity Add hands back, which is tracked but has no database-generated Id
            // until the context is saved.
            return AgentCommands.Add(new AgentCommandData(command));
        }

        public IAgentCommandData GetAgentCommand(int cmdId)
        {
            // Returns null when no command has this Id.
            return AgentCommands.SingleOrDefault(c => c.Id == cmdId);
        }

        public void UpdateAgentCommandResult(long commandId, Common.Agent.CommandStatusEnum status, string result, DateTime completedTime)
        {
            // Single throws when the command does not exist, so results for unknown commands fail
            // here rather than being silently dropped.
            var acd = AgentCommands.Single(a => a.Id == commandId);
            acd.Status = status;
            acd.Result = result;
            acd.CompletedTime = completedTime;
        }

        #endregion

        #region Agent Heartbeat

        public DbSet<AgentComponentHeartbeatData> AgentHeartbeats { get; set; }

        public void UpdateAgentHeartBeat(IAgentComponentHeartbeatData heartbeatData)
        {
            // Heartbeats are upserted per ComputerName and ComponentId pair, so each component on
            // a machine keeps exactly one row holding its latest state.
            var agentHeartbeatData = AgentHeartbeats.SingleOrDefault(a => a.ComputerName == heartbeatData.ComputerName && a.ComponentId == heartbeatData.ComponentId);
            if (agentHeartbeatData == null)
            {
                AgentHeartbeats.Add(new AgentComponentHeartbeatData(heartbeatData));
            }
            else
            {
                agentHeartbeatData.IsMaster = heartbeatData.IsMaster;
                agentHeartbeatData.Message = heartbeatData.Message;
                agentHeartbeatData.Timestamp = heartbeatData.Timestamp;
            }
        }

        public IEnumerable<IAgentComponentHeartbeatData> GetAgentHeartbeats(System.Linq.Expressions.Expression<Func<IAgentComponentHeartbeatData, bool>> filter, int count)
        {
            // A null filter returns the first count rows across all heartbeats.
            if (filter == null)
            {
                // Ordering by ComputerName descending makes Take deterministic; ToList runs the
                // query now, so callers get a materialised list rather than a live query.
                return AgentHeartbeats.OrderByDescending(l => l.ComputerName).Take(count).ToList();
            }

            // The interface-typed expression is applied to the concrete set through IQueryable
            // covariance, so filters must use members EF can translate to SQL.
            return AgentHeartbeats.Where<IAgentComponentHeartbeatData>(filter).OrderByDescending(l => l.ComputerName).Take(count).ToList();
        }

        #endregion

        #region Agent Logging

        public DbSet<AgentLogData> AgentLogs { get; set; }

        public void WriteAgentLog(IAgentLogData logData)
        {
            // Log entries are only ever appended here, never updated.
            AgentLogs.Add(new AgentLogData(logData));
        }

        public IEnumerable<IAgentLogData> GetAgentLogs(System.Linq.Expressions.Expression<Func<IAgentLogData, bool>> filter, int count)
        {
            if (filter == null)
            {
                // Newest entries first, limited to count.
                return AgentLogs.OrderByDescending(l => l.Timestamp).Take(count).ToList();
            }

            return AgentLogs.Where<IAgentLogData>(filter).OrderByDescending(l => l.Timestamp).Take(count).ToList();
        }

        public QueryResult<IAgentLogData> GetSortedandFilteredAgentLogs(System.Linq.Expressions.Expression<Func<IAgentLogData, bool>> filter, string sortProperty, int? skip, int? take)
        {
            var queryResult = new QueryResult<IAgentLogData>();
            IQueryable<IAgentLogData> logs = AgentLogs;
            // totalCount is taken before filtering and filteredTotalCount after, so a pager can
            // show both; for example 500 logs with 120 matching gives 500 and 120.
            queryResult.totalCount = logs.Count();
            // sortProperty is a System.Linq.Dynamic.Core ordering string such as "Timestamp desc",
            // parsed at run time, so an unknown property name fails only when the query is built.
            logs = logs.Where(filter).OrderBy(sortProperty);
            queryResult.filteredTotalCount = logs.Count();
            // Skip defaults to 0 and take to 25; with 120 matches, skip 100 and take null returns
            // the last 20.
            logs = logs.Skip(skip.GetValueOrDefault()).Take(take ?? 25);
            queryResult.items = logs.ToList();
            return queryResult;
        }

        #endregion

        #region Agents

        public DbSet<AgentData> Agents { get; set; }

        public void AddOrUpdateAgentStatus(IAgentData agentData)
        {
            // Agents are keyed by ComputerName alone; the first report creates the row and later
            // reports update it.
            var ad = Agents.SingleOrDefault(a => a.ComputerName == agentData.ComputerName);
            if (ad == null)
            {
                Agents.Add(new AgentData(agentData));
            }
            else
            {
                // An empty or null IpAddress keeps the previously stored address, while version,
                // time and status are always overwritten.
                if (!String.IsNullOrEmpty(agentData.IpAddress))
                {
                    ad.IpAddress = agentData.IpAddress;
                }
                ad.AgentVersion = agentData.AgentVersion;
                ad.LastUpdatedTime = agentData.LastUpdatedTime;
                ad.Status = agentData.Status;
            }
        }

        public IEnumerable<IAgentData> GetAgents()
        {
            return Agents.ToList();
        }

        public IAgentData GetAgent(string computerName)
        {
            return Agents.SingleOrDefault(x => x.ComputerName == computerName);
        }

        public IEnumerable<IAgentCommandData> GetAgentCommands(string computerName)
        {
            // Only Queued or Executing commands are returned, so finished commands are not handed
            // to the agent again.
            return AgentCommands.Where(a => (a.Status == CommandStatusEnum.Queued || a.Status == CommandStatusEnum.Executing) && a.AgentComputerName == computerName).ToList();
        }

        #endregion

        public IEnumerable<IAppSettingData> GetAgentSettings(string computerName)
        {
            // Reads the application settings stored under the AgentSettings app name.
            return GetAppSettings(AppSettingData.AppNameEnum.AgentSettings.ToString());
        }

        #endregion

        #endregion

        public DbSet<AzurePackSubscriptionData> AzurePackSubscriptions { get; set; }

        #region IBillingProviderUserProductRepository Members

        public IAzurePackSubscriptionData GetBillingProviderUserProduct(string subscriptionId)
        {
            return AzurePackSubscriptions.SingleOrDefault(up => up.SubscriptionId == subscriptionId);
        }

        public List<IAzurePackSubscriptionData> GetBillingProviderUserProductsForEmail(string emailId)
        {
            // Materialises the concrete rows first, then casts each to the interface to fit the
            // declared return type.
            return AzurePackSubscriptions.Where(up => up.EmailId == emailId).ToList<AzurePackSubscriptionData>().Select(up => (IAzurePackSubscriptionData)up).ToList<IAzurePackSubscriptionData>();
        }

        public IAzurePackSubscriptionData GetBillingProviderUserProduct(string emailId, string subscriptionId)
        {
            return AzurePackSubscriptions.SingleOrDefault(up => up.EmailId == emailId && up.SubscriptionId == subscriptionId);
        }

        public IAzurePackSubscriptionData GetBillingProviderUserProduct(int id)
        {
            // Looks up by primary key Id; null when absent.
            return AzurePackSubscriptions.FirstOrDefault(u => u.Id == id);
        }

        public IAzurePackSubscriptionData AddBillingProviderUserProduct(IAzurePackSubscriptionInfo input)
        {
            return AzurePackSubscriptions.Add(new AzurePackSubscriptionData(input));
        }

        public IAzurePackSubscriptionData UpdateBillingProviderUserProduct(IAzurePackSubscriptionData input)
        {
            // Single throws when no row has input.Id; DataMapper then copies the input's values
            // onto the tracked entity, so change tracking picks them up on save.
            var up = AzurePackSubscriptions.Single(p => p.Id == input.Id);
            DataMapper.Map<IAzurePackSubscriptionData, AzurePackSubscriptionData>(input, up);
            return up;
        }

        public void DeleteBillingProviderUserProduct(int id)
        {
            // Deleting an Id that does not exist is a no-op.
            var userProduct = AzurePackSubscriptions.SingleOrDefault(p => p.Id == id);
            if (userProduct != null)
            {
                AzurePackSubscriptions.Remove(userProduct);
            }
        }

        #endregion

        public virtual DbSet<BillingAccountProfileMapperData> BillingProfiles { get; set; }
        public virtual DbSet<DailyTenantCostReportData> DailyTenantCostReport { get; set; }
        public virtual DbSet<UserCreditsData> UserCredits { get; set; }
        public virtual DbSet<UserCreditsLogData> UserCreditsLog { get; set; }

        #region IUserCreditsManagement
        public void AddUserCredit(string userId, string isoCurrencySymbol, decimal money, bool isLowCreditsCheckerEnabled, string initiatedBy)
        {
            DateTime utcNow = DateTime.UtcNow;
            // A display name such as "alice (Inactive/Deleted)" is cut back to "alice": Remove
            // drops everything from the first occurrence of the suffix onward.
            if (userId.Contains(deletedUserNameSuffix))
            {
                var index = userId.IndexOf(deletedUserNameSuffix);
                userId = userId.Remove(index);
            }
            // Credits are held per user and currency, so one user may have separate USD and EUR
            // balances.
            var userCreditsData = GetUserCreditForUser(userId, isoCurrencySymbol);
            if (userCreditsData != null)
            {
                // Adds to the existing balance: 50 plus money 20 gives 70; a negative money lowers
                // it.
                userCreditsData.CreditBalance += money;
                // The low-credits flag changes only when the exact, case-sensitive initiator is
                // "Admin"; a new record always takes the given flag.
                if (initiatedBy == "Admin")
                {
                    userCreditsData.IsLowCreditsCheckerEnabled = isLowCreditsCheckerEnabled;
                }
                userCreditsData.LastUpdatedTime = utcNow;
            }
            else
            {
                UserCreditsData newUserCreditsData = new UserCreditsData()
                {
                    UserId = userId,
                    CreditBalance = money,
                    CreatedTime = utcNow,
                    LastUpdatedTime = utcNow,
                    IsLowCreditsCheckerEnabled = isLowCreditsCheckerEnabled,
                    ISOCurrencySymbol = isoCurrencySymbol,
                };

                UserCredits.Add(newUserCreditsData);
            }

            // An audit row is written for every call, whether the balance row was created or
            // updated.
            var logData = new UserCreditsLogData()
            {
                UserId = userId,
                Amount = money,
                CreatedTime = DateTime.UtcNow,
                AddedBy = initiatedBy,
                Comments = "User Credits added.",
                ISOCurrencySymbol = isoCurrencySymbol,
            };
            UserCreditsLog.Add(logData);
        }

        public void UpdateUserCredits(string userId, string isoCurrencySymbol, decimal creditValue, bool isLowCreditsCheckerEnabled, string initiatedBy)
        {
            DateTime utcNow = DateTime.UtcNow;
            // Unlike AddUserCredit, the userId is looked up exactly as given.
            var userCreditsData = GetUserCreditForUser(userId, isoCurrencySymbol);
            if (userCreditsData != null)
            {
                // Sets the balance outright instead of adding to it: a balance of 70 with
                // creditValue 30 becomes 30.
                userCreditsData.CreditBalance = creditValue;
                if (initiatedBy == "Admin")
                {
                    userCreditsData.IsLowCreditsCheckerEnabled = isLowCreditsCheckerEnabled;
                }
                userCreditsData.LastUpdatedTime = utcNow;
            }
            else
            {
                // With no existing row this falls back to AddUserCredit, which creates the row
                // with creditValue as its balance and writes the audit log entry.
                AddUserCredit(userId, isoCurrencySymbol, creditValue, isLowCreditsCheckerEnabled, initiatedBy);
            }
        }        

        public decimal GetCurrentBalance(string userId)
        {
            var userCues = GetUserCreditForUser(userId);
            // A user with no credit record reports a balance of 0.
            return (userCues == null) ? 0 : userCues.CreditBalance;
        }

        public List<UserCreditsInfo> ListUserCredits()
        {
            List<UserCreditsInfo> uliList = new List<UserCreditsInfo>();
            UserIdList userIdList = GetUserIdList();
            List<string> deletedUseridList = userIdList.DeletedUserIdList;
            List<string> activeUseridList = userIdList.ActiveUserIdList;
            foreach (var ucData in UserCredits)
            {
                var userId = ucData.UserId;
                // Credit rows whose user administers no subscription at all are left out of the
                // listing.
                if (userIdList.AvailableUserIdList.Contains(userId))
                {
                    decimal remainingCredits = 0;
                    // Remaining credits are computed only for active users; deleted users keep a
                    // remaining value of 0.
                    if (activeUseridList.Contains(userId))
                    {
                        decimal netExpense = GetNetExpenseOfUserAfterOfferCredits(userId, ucData.ISOCurrencySymbol);
                        remainingCredits = (ucData.CreditBalance - netExpense);
                        // Clamped at zero: balance 100 with net expense 130 gives 0, with net
                        // expense 40 gives 60.
                        remainingCredits = (remainingCredits < 0) ? 0 : remainingCredits;
                    }
                    UserCreditsInfo uli = new UserCreditsInfo()
                    {
                        UserId = ucData.UserId,
                        CreditBalance = ucData.CreditBalance,
                        IsLowCreditsCheckerEnabled = ucData.IsLowCreditsCheckerEnabled,
                        ISOCurrencySymbol = ucData.ISOCurrencySymbol,
                        RemainingCredits = remainingCredits,
                        UserIdDisplayName = ucData.UserId
                    };
                    // Only the display name gets the suffix; UserId stays the raw stored value.
                    if (deletedUseridList.Contains(userId))
                    {
                        uli.UserIdDisplayName += deletedUserNameSuffix;
                    }
                    uliList.Add(uli);
                }
            }
            return uliList;
        }

        public Dictionary<string, List<string>> ListEligibileUsersForAddingCredits()
        {
            UserIdList userIdList = GetUserIdList();
            var userIdAndISOCurrencyLists = GetCurrencyListForUsers(userIdList.ActiveUserIdList);
            Dictionary<string, List<string>> eligibleUserIdAndISOCurrencyLists = new Dictionary<string, List<string>>();

            foreach (var userIdAndISO in userIdAndISOCurrencyLists)
            {
                string userId = userIdAndISO.Key;
                List<string> ISOCurrencyList = userIdAndISO.Value;
                List<string> eligibleISOCurrencyList = new List<string>();
                // A currency is eligible only when the user has no credit record in it yet; for a
                // user with USD and EUR where USD already exists, the result is just EUR.
                foreach (string isoCurrency in ISOCurrencyList)
                {
                    var dbValue = GetUserCreditForUser(userId, isoCurrency);
                    if (dbValue == null)
                    {
                        eligibleISOCurrencyList.Add(isoCurrency);
                    }
                }
                // Users with no eligible currency are omitted from the dictionary entirely.
                if (eligibleISOCurrencyList.Count > 0)
                {
                    eligibleUserIdAndISOCurrencyLists.Add(userId, eligibleISOCurrencyList);
                }
            }
            return eligibleUserIdAndISOCurrencyLists;
        }

        public Dictionary<string, List<string>> ListUserIds()
        {
            UserIdList userIdList = GetUserIdList();
            // Both active and deleted users are included, unlike the eligibility list, which uses
            // active users only.
            return GetCurrencyListForUsers(userIdList.ActiveUserIdList, userIdList.DeletedUserIdList);
        }

        private UserIdList GetUserIdList()
        {
            UserIdList currentIdUserList = new UserIdList();
            var currentMonth = GetCurrentMonth();
            // The window runs from currentMonth up to but not including the same point one month
            // later.
            var nextMonth = currentMonth.AddMonths(1);
            // Every admin of any subscription, deleted or not, counts as available.
            currentIdUserList.AvailableUserIdList =
                Subscriptions.Select(x => x.AdminId).Distinct()
                .ToList();
            // An admin is active with any live subscription, or with one deleted inside the
            // current month window, so its usage this month still counts.
            currentIdUserList.ActiveUserIdList =
                Subscriptions.Where(x => !x.IsDeleted || ((x.IsDeleted) && (x.DeletedTime >= currentMonth && x.DeletedTime < nextMonth))).Select(x => x.AdminId).Distinct()
                .ToList();
            currentIdUserList.DeletedUserIdList =
                Subscriptions.Where(x => x.IsDeleted).Select(x => x.AdminId).Distinct()
                .ToList();
            // Removing active admins leaves only those whose subscriptions are all deleted before
            // this month; an admin with one live and one old deleted subscription stays active
            // only.
            currentIdUserList.DeletedUserIdList = currentIdUserList.DeletedUserIdList.Except(currentIdUserList.ActiveUserIdList).ToList();
            return currentIdUserList;
        }
        #endregion
    }
}
