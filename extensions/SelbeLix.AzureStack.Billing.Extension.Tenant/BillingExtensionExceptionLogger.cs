/*
 * Writes each unhandled Web API exception to the Windows event log as an error entry, and
 * Global.asax registers it as an IExceptionLogger service.
 */
using System;
using System.Net.Http;
using System.Web.Http.ExceptionHandling;
using System.Diagnostics;


namespace SelbeLix.AzureStack.Billing.Extension.Tenant
{
    public class BillingExtensionExceptionLogger : ExceptionLogger
    {
        public override void Log(ExceptionLoggerContext context)
        {
            Exception excp = context.Exception;
            string entryDescription = String.Format("MAS Billing Extension: Unhandled exception caught at Exception Logger.\nException:\n{0}", excp); // Flow with Exception.ToString();
            // The first argument of this WriteEntry overload is the event source name, not the log
            // name.
            EventLog.WriteEntry("Application", entryDescription, EventLogEntryType.Error);
        }
    }
}
