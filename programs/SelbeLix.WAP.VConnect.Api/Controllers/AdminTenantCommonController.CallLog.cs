namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    /// <summary>
    /// What the call log entry of a [CallLog] action (CallLogAttribute) records: it reads the
    /// target resource and the message from the request's properties.
    /// </summary>
    public abstract partial class AdminTenantCommonController
    {
        protected void UpdateCallLogResourceStatus(string resourceName)
        {
            if (Request == null) return;
            Request.Properties["TargetResourceName"] = resourceName;
        }

        protected void UpdateCallLogMessageStatus(string message)
        {
            if (Request == null) return;
            Request.Properties["Message"] = message;
        }
    }
}
