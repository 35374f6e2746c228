using System;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public sealed partial class TenantController
    {
        /// <summary>A named value of the call in the request's properties, where CallLogAttribute reads its entry's values.</summary>
        private void UpdateCallLogProperty(string name, object value)
        {
            if (Request == null) return;
            Request.Properties[name] = value;
        }

        /// <summary>The call log entry records the failure's message.</summary>
        private void UpdateCallLogException(Exception ex)
        {
            UpdateCallLogMessageStatus(ex.Message);
        }
    }
}
