/*
 * Declares the status enum for add-on requests and the stored request record. The record links a
 * subscription and an admin to an add-on and its instance, and carries a status enum and string, a
 * retry count, a deletion flag, error text and timestamps. GetSubscription returns an
 * ISubscriptionData for the record.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    #region AddOn Status
    /// <summary>
    /// There are two ranges, 0 to 60 and 100 to 160, in steps of ten. The aliases reuse them:
    /// RequestInitiated and NoAction are 0, Paid is 100, Queued is 110, Synching is 20 and Failed
    /// is 50.
    /// </summary>
    public enum AddOnStatusEnum
    {
        Created = 0,
        AddOnCreated = 10,
        Syncing = 20,
        Provisioned = 30,
        OutOfSync = 40,
        ErrorCreatingAddOn = 50,
        ErrorSynching = 60,

        // Names the billing persistence and jobs use.
        NewRequest = 100,
        Paid = NewRequest,
        Pending = 110,
        InProcess = 120,
        RequestSucceeded = 130,
        Completed = 140,
        Error = 150,
        ReadyForDeletion = 160,
        // A new add-on request (status 0), as the add-on request sync names it.
        RequestInitiated = Created,
        // The names the add-on event handler and request sync use.
        NoAction = Created,
        Queued = Pending,
        Synching = Syncing,
        Failed = ErrorCreatingAddOn
    }
    #endregion

    #region interface
    public interface IAddOnRequestStatusData
    {
        long Id {get;set;}

        string SubscriptionId { get; set; }
        string AdminId { get; set; }
        string AddOnName { get; set; }
        string AddOnId { get; set; }
        string AddOnInstanceId { get; set; }
        AddOnStatusEnum RequestStatus { get; set; }
        string RequestStatusString { get; set; }
        int RetryCount { get; set; }
        bool IsDeleted { get; set; }
        string ErrorMessage { get; set; }
        DateTime CreatedTime { get; set; }
        DateTime DeletedTime { get; set; }
        DateTime UpdatedTime { get; set; }

        ISubscriptionData GetSubscription();
    }
    #endregion
}
