using System;
using Microsoft.WindowsAzure.Management.Models;

using SelbeLix.Csp.Persistence.Sql;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.Payment.Persistence.Sql;
using SelbeLix.Infra.Operations.Persistence.Sql;
using SelbeLix.WAP.Billing.Common.Contracts.Repository;
using SelbeLix.WAP.Billing.Common.Alerts;



namespace SelbeLix.WAP.Billing.Persistence.Sql.Data
{
    /// <summary>
    /// Contains an alert rule - this is the data type sent in nested form with an alert.
    /// </summary>
    [Serializable]
    public partial class AlertRuleData : IAlertRuleData
    {
    }

    /// <summary>
    /// Contains a notification event - this contains the event type (and severity etc.) as well as the actual event instance data 
    /// </summary>
    [Serializable]
    public partial class NotificationEventData : INotificationEventData
    {
    }

    /// <summary>
    /// Contains item in the email dispatch queue - this has a link back to the notification event that triggered it,
    /// as well as to the alert rule definition.
    /// </summary>
    [Serializable]
    public partial class EmailDispatchQueueData : IEmailDispatchQueueData
    {
    }
}
