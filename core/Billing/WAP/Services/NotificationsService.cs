/*
 * Converts stored alert rule definitions into outgoing notification rules and back, and lists,
 * clears, deletes and dismisses notification events. Each public method creates its own repository
 * from the factory and disposes it before returning. Rule reads and writes pass through a switch
 * on RuleProviderId that picks one of three mappers, and an id outside those three throws
 * ArgumentException. Writes call SaveChanges after the repository operation, but the two
 * rule-clearing methods save only when the repository call returns true. User notification listing
 * first gathers subscription ids, then calls GetNotifications once per subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.Billing.WAP.Alerts.Mappers;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Alerts;

namespace SelbeLix.Billing.WAP.Services
{
    public class NotificationsService
    {
        /// <summary>
        /// Kept for the object's lifetime. Every operation creates and disposes its own repository
        /// from it, so no repository state is shared between calls.
        /// </summary>
        private ISelbeLixBillingRepositoryFactory _repositoryFactory;

        public NotificationsService(ISelbeLixBillingRepositoryFactory repositoryFactory)
        {
            _repositoryFactory = repositoryFactory;
        }

        /// <summary>
        /// Collects rules from the subscriptions the user owns plus the given co-admin ids, with no
        /// de-duplication. An id that appears in both lists has its rules returned twice. A null
        /// coAdminIds makes AddRange throw ArgumentNullException.
        /// </summary>
        public List<NotificationRuleOut> ListRules(string userId, List<string> coAdminIds)
        {
            using (var repo = _repositoryFactory.Create())
            {
                // ToList gives a mutable copy so the co-admin ids can be appended. For example,
                // owned [A, B] plus coAdminIds [C] gives [A, B, C], and rules are read in that
                // order.
                var subscriptionIds = repo.GetSubscriptionIdsOfUser(userId).ToList();
                subscriptionIds.AddRange(coAdminIds);

                var notificationRules = new List<NotificationRuleOut>();

                foreach (var subscriptionId in subscriptionIds)
                {
                    var alertRuleDefs = repo.GetAlertRuleDefsForSubscription(subscriptionId);
                    foreach (var input in alertRuleDefs)
                    {
                        // If any stored rule has an unrecognised provider id, the mapper switch
                        // throws and the whole listing fails instead of skipping that rule.
                        var notificationRule = GetNotificationRuleOut(input);
                        notificationRules.Add(notificationRule);
                    }
                }

                return notificationRules;
            }
        }

        /// <summary>
        /// Applies the same mapping as ListRules to the admin rule set. An unrecognised provider id
        /// here also aborts the whole list.
        /// </summary>
        public List<NotificationRuleOut> ListAdminRules()
        {
            using (var repo = _repositoryFactory.Create())
            {
                var alertRuleDefs = repo.GetAdminAlertRuleDefs();

                var notificationRules = new List<NotificationRuleOut>();

                foreach (var input in alertRuleDefs)
                {
                    var notificationRule = GetNotificationRuleOut(input);
                    notificationRules.Add(notificationRule);
                }

                return notificationRules;
            }
        }
        
        /// <summary>
        /// Matches RuleProviderId exactly and case-sensitively against the three known ids. Any
        /// other value, including null, falls past the switch to the throw. MapToAlertRule is the
        /// reverse direction and must accept the same set of ids.
        /// </summary>
        private NotificationRuleOut GetNotificationRuleOut(IAlertRuleData input)
        {
            switch (input.RuleProviderId)
            {
                case "UsageExceedsValue":
                    return UsageExceedsRuleMapper.MapToNotificationRule(input);
                case "LowCreditValue":
                    return LowCreditValueRuleMapper.MapToNotificationRule(input);
                case "BudgetWarningPercentage":
                    return BudgetWarningRuleMapper.MapToNotificationRule(input);
            }

            throw new ArgumentException("Unknown Rule Event: " + input.RuleProviderId);
        } 

        /// <summary>
        /// Builds a fixed catalogue of the rule types a caller may create, without touching the
        /// repository. Admins get only LowCreditValue, and everyone else gets UsageExceedsValue and
        /// BudgetWarningPercentage. Each RuleProviderId here must match a case in both mapping
        /// switches, or rules created from it cannot be saved or listed. Attribute values are
        /// strings, so callers must parse min and max themselves.
        /// </summary>
        public List<NotificationRuleDefinitionOut> GetNotificationRuleDefinitions(bool isAdmin)
        {
            var retValue = new List<NotificationRuleDefinitionOut>();

            if (isAdmin)
            {
                retValue.Add(new NotificationRuleDefinitionOut
                {
                    RuleProviderId = "LowCreditValue",
                    DisplayName = "Low Credit Check",
                    Parameters = new List<NotificationRuleDefinitionOut.RuleParameterDefinition>
                    {
                        new NotificationRuleDefinitionOut.RuleParameterDefinition()
                        {
                            // Both credit parameters share the same required, min 1 and max
                            // 1000000000000000 attributes. Neither attribute expresses a relation
                            // between the two values.
                            ParamName = "CreditBalanceLessThan",
                            DisplayName = "Credit Less than",
                            ParamType = "Decimal",
                            Attributes = new Dictionary<string, string>
                            {
                                {"required", "true"},
                                {"min", "1"},
                                {"max", "1000000000000000"}
                            }
                        },
                        new NotificationRuleDefinitionOut.RuleParameterDefinition()
                        {
                            ParamName = "CreditBalanceGreaterThan",
                            DisplayName = "Credit Greater than",
                            ParamType = "Decimal",
                            Attributes = new Dictionary<string, string>
                            {
                                {"required", "true"},
                                {"min", "1"},
                                {"max", "1000000000000000"}
                            }
                        }
                    }
                });
            }
            else
            {
                // Unlike the admin definition, the non-admin definitions set
                // AllowedApplicabilities, and they limit it to AllServices.
                retValue.Add(new NotificationRuleDefinitionOut
                {
                    RuleProviderId = "UsageExceedsValue",
                    DisplayName = "Usage Exceeds Check",
                    AllowedApplicabilities = new List<AlertApplicability>
                    {
                        AlertApplicability.AllServices
                    },
                    Parameters = new List<NotificationRuleDefinitionOut.RuleParameterDefinition>
                    {
                        new NotificationRuleDefinitionOut.RuleParameterDefinition()
                        {
                            ParamName = "Value",
                            DisplayName = "Limit Value",
                            ParamType = "Decimal",
                            Attributes = new Dictionary<string, string>
                            {
                                {"required", "true"},
                                {"min", "1"},
                                {"max", "1000000000000000"}
                            }
                        }
                    }
                });

                retValue.Add(new NotificationRuleDefinitionOut
                {
                    RuleProviderId = "BudgetWarningPercentage",
                    DisplayName = "Budget Exceeds Check",
                    AllowedApplicabilities = new List<AlertApplicability>
                    {
                        AlertApplicability.AllServices
                    },
                    Parameters = new List<NotificationRuleDefinitionOut.RuleParameterDefinition>
                    {
                        new NotificationRuleDefinitionOut.RuleParameterDefinition()
                        {
                            // Budget has the wide upper bound used elsewhere. BudgetThreshold,
                            // below, is a percentage and is capped at 100.
                            ParamName = "Budget",
                            DisplayName = "Budget Value",
                            ParamType = "Decimal",
                            Attributes = new Dictionary<string, string>
                            {
                                {"required", "true"},
                                {"min", "1"},
                                {"max", "1000000000000000"}
                            }
                        },
                        new NotificationRuleDefinitionOut.RuleParameterDefinition()
                        {
                            ParamName = "BudgetThreshold",
                            DisplayName = "Budget Threshold (in Percentage)",
                            ParamType = "Decimal",
                            Attributes = new Dictionary<string, string>
                            {
                                {"required", "true"},
                                {"min", "1"},
                                {"max", "100"}
                            }
                        }
                    }
                });
            }
            return retValue;
        }

        /// <summary>
        /// Mapping runs before a repository is opened, so an unknown provider id throws without
        /// touching storage. The quota email helper runs on the same repository only after
        /// SaveChanges returns, with the key MaxNotificationRules and a null second argument.
        /// </summary>
        public void AddRule(NotificationRuleIn input)
        {
            var alertRuleDef = MapToAlertRule(input);

            using (var repo = _repositoryFactory.Create())
            {
                repo.AddAlertRuleDef(alertRuleDef);
                repo.SaveChanges();

                var emailNotificationHelper = new LicenseEmailNotificationHelper(repo);
                emailNotificationHelper.SendEmailNotificationForConsumedQuota("MaxNotificationRules", null);
            }
        }

        /// <summary>
        /// Uses the same mapping and save sequence as AddRule but sends no quota email.
        /// </summary>
        public void UpdateRule(NotificationRuleIn input)
        {
            var alertRuleDef = MapToAlertRule(input);

            using (var repo = _repositoryFactory.Create())
            {
                repo.UpdateAlertRuleDef(alertRuleDef);
                repo.SaveChanges();
            }
        }

        /// <summary>
        /// Static inverse of GetNotificationRuleOut. It has the same three provider ids, and its
        /// default case throws for anything else.
        /// </summary>
        private static AlertRuleDef MapToAlertRule(NotificationRuleIn input)
        {
            AlertRuleDef alertRuleDef;

            switch (input.RuleProviderId)
            {
                case "UsageExceedsValue":
                    alertRuleDef = UsageExceedsRuleMapper.MapToAlertRule(input);
                    break;
                case "LowCreditValue":
                    alertRuleDef = LowCreditValueRuleMapper.MapToAlertRule(input);
                    break;
                case "BudgetWarningPercentage":
                    alertRuleDef = BudgetWarningRuleMapper.MapToAlertRule(input);
                    break;
                default: throw new ArgumentException("Unknown Rule Event: " + input.RuleProviderId);
            }

            return alertRuleDef;
        }

        /// <summary>
        /// Rule ids are int, while notification ids below are long.
        /// </summary>
        public void DeleteRule(int id)
        {
            using (var repo = _repositoryFactory.Create())
            {
                repo.DeleteAlertRuleDef(id);
                repo.SaveChanges();
            }
        }

        /// <summary>
        /// SaveChanges runs only when the repository call returns true. On false nothing is
        /// committed.
        /// </summary>
        public void ClearAllAlertRules(string subscriptionId)
        {
            using (var repo = _repositoryFactory.Create())
            {
                if (repo.ClearAllAlertRules(subscriptionId))
                {
                    repo.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Uses the same conditional save as ClearAllAlertRules, applied to the admin rule set.
        /// </summary>
        public void ClearAllAdminAlertRules()
        {
            using (var repo = _repositoryFactory.Create())
            {
                if (repo.ClearAllAdminAlertRules())
                {
                    repo.SaveChanges();
                }
            }
        }

        /// <summary>
        /// When userId.IsNullOrEmpty() is false, subscriptionId is ignored. For example, ("S1",
        /// "U1") returns notifications for all subscriptions U1 owns, which need not include S1. No
        /// co-admin ids are passed on that path.
        /// </summary>
        public List<NotificationEvent> ListNotifications(string subscriptionId, string userId = null)
        {
            if (!userId.IsNullOrEmpty())
            {
                //then list notifications by user profile & subscription linkage
                return GetNotificationsForUser(userId);
            }

            //otherwise return it directly by subscription alone
            return GetNotifications(subscriptionId);
        }

        /// <summary>
        /// If subscriptionIds passes the IsNullOrEmpty check, the user's own subscription ids are
        /// loaded. Otherwise the given list is used as is, without adding the user's subscriptions.
        /// Results are concatenated in subscription order.
        /// </summary>
        public List<NotificationEvent> GetNotificationsForUser(string userId, List<string> subscriptionIds = null)
        {
            using (var repo = _repositoryFactory.Create())
            {
                var ret = new List<NotificationEvent>();

                //populate the subscription id list, if no co-admin ids
                if (subscriptionIds.IsNullOrEmpty())
                {
                    // This lookup is the only use of the outer repository. Each GetNotifications
                    // call below opens a second one while this one is still open.
                    subscriptionIds = repo.GetSubscriptionIdsOfUser(userId).ToList();
                }

                foreach (var subscriptionId in subscriptionIds)
                {
                    ret.AddRange(GetNotifications(subscriptionId));
                }

                return ret;
            }
        }

        private List<NotificationEvent> GetNotifications(string subscriptionId)
        {
            using (var repo = _repositoryFactory.Create())
            {
                // ToList runs the query and mapping before the repository is disposed. A lazily
                // evaluated sequence would otherwise be read after disposal.
                return repo.GetNotifications(subscriptionId).Select(r => DataMapper.Map<INotificationEventData, NotificationEvent>(r)).ToList();
            }
        }

        public List<NotificationEvent> ListNotificationsForAdmin()
        {
            using (var repo = _repositoryFactory.Create())
            {
                // Maps admin notifications the same way as GetNotifications, and materialises them
                // before disposal for the same reason.
                return repo.GetAdminNotifications().Select(r => DataMapper.Map<INotificationEventData, NotificationEvent>(r)).ToList();
            }
        }

        /// <summary>
        /// Unlike the rule-clearing methods, this saves without checking a result.
        /// </summary>
        public void ClearAllNotifications(string subscriptionId)
        {
            using (var repo = _repositoryFactory.Create())
            {
                repo.ClearAllNotifications(subscriptionId);
                repo.SaveChanges();
            }
        }

        public void ClearAllAdminNotifications()
        {
            using (var repo = _repositoryFactory.Create())
            {
                repo.ClearAllAdminNotifications();
                repo.SaveChanges();
            }
        }

        /// <summary>
        /// Deletes a notification by id and commits at once.
        /// </summary>
        public void DeleteNotification(long id)
        {
            using (var repo = _repositoryFactory.Create())
            {
                repo.DeleteNotification(id);
                repo.SaveChanges();
            }
        }

        /// <summary>
        /// Uses the same id and save pattern as DeleteNotification but calls the repository's
        /// dismiss operation instead of delete.
        /// </summary>
        public void DismissNotification(long id)
        {
            using (var repo = _repositoryFactory.Create())
            {
                repo.DismissNotification(id);
                repo.SaveChanges();
            }
        }
    }
}
