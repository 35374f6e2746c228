using System.Collections.Generic;
using SelbeLix.WAP.Billing.Common.Alerts;

namespace SelbeLix.WAP.Billing.Common
{
    /// <summary>
    /// Abstract interface for usage alerts and notifications.
    /// </summary>
    public interface IUsageAlertsAndNotifiationsRepository
    {
        #region Usage Alerts and Notifications

        /// <summary>
        /// Retrieves all user's alert rules.
        /// </summary>
        /// <returns>List of alert rules.</returns>
        IEnumerable<IAlertRuleData> GetAlertRuleDefs();

        /// <summary>
        /// Retrieves all admin's alert rules.
        /// </summary>
        /// <returns>List of alert rules.</returns>
        IEnumerable<IAlertRuleData> GetAdminAlertRuleDefs();

        /// <summary>
        /// Retrieves all alert rules for the given subscription.
        /// </summary>
        /// <param name="subscriptionId">Subscription Id.</param>
        /// <returns>List of alert rules.</returns>
        IEnumerable<IAlertRuleData> GetAlertRuleDefsForSubscription(string subscriptionId);

        /// <summary>
        /// Adds an alert definition to the repository for the subscription.
        /// </summary>
        /// <param name="alertDef">Alert definition.</param>
        void AddAlertRuleDef(IAlertRuleData alertDef);

        /// <summary>
        /// Updates an alert definition.
        /// </summary>
        /// <param name="alertDef">Alert definition to be updated.</param>
        /// <returns>Update alert data.</returns>
        IAlertRuleData UpdateAlertRuleDef(IAlertRuleData alertDef);

        /// <summary>
        /// Deletes an alert rule definition with given id.
        /// </summary>
        /// <param name="id">Alert def id.</param>
        void DeleteAlertRuleDef(int id);

        /// <summary>
        /// Clears all alerts rules associated with the subscription.
        /// </summary>
        /// <param name="subscriptionId">Subscription Id.</param>
        /// <returns>Status flag.</returns>
        bool ClearAllAlertRules(string subscriptionId);

        /// <summary>
        /// Clears all admin alerts rules.
        /// </summary>        
        /// <returns>Status flag.</returns>
        bool ClearAllAdminAlertRules();

        /// <summary>
        /// Retrieves all the notifications.
        /// </summary>
        /// <returns>List of notifications.</returns>
        IEnumerable<INotificationEventData> GetNotifications();

        /// <summary>
        /// Retrieves all the admin notifications.
        /// </summary>
        /// <returns>List of notifications.</returns>
        IEnumerable<INotificationEventData> GetAdminNotifications();

        /// <summary>
        /// Retrieves all the notifications associated with the subscription.
        /// </summary>
        /// <param name="subscriptionId">Subscription Id.</param>
        /// <returns>List of notifications.</returns>
        IEnumerable<INotificationEventData> GetNotifications(string subscriptionId);

        /// <summary>
        /// Retrieves a notification by id.
        /// </summary>
        /// <param name="id">Notification id.</param>
        /// <returns>Notification if found else null.</returns>
        INotificationEventData GetNotification(long id);

        /// <summary>
        /// Adds a new notification.
        /// </summary>
        /// <param name="notif">Notification.</param>
        /// <returns>Newly added notification.</returns>
        INotificationEventData AddNotification(INotificationEventData notif);

        /// <summary>
        /// Clears all notifications associated with the subscription.
        /// </summary>
        /// <param name="subscriptionId">Subscription Id.</param>
        void ClearAllNotifications(string subscriptionId);

        /// <summary>
        /// Clears all admin notifications.
        /// </summary>
        void ClearAllAdminNotifications();

        /// <summary>
        /// Deletes a notification.
        /// </summary>
        /// <param name="id">Notification id.</param>
        void DeleteNotification(long id);

        /// <summary>
        /// Dismisses a notification.
        /// </summary>
        /// <param name="id">Notification id.</param>
        void DismissNotification(long id);

        #endregion
    }
}
