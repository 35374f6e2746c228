/*
 * Writes one call-log record to the database after each Web API action that carries this attribute
 * runs. The constructor reads the config setting from the current HTTP context and builds a
 * repository factory from its database setting. After the action, the filter gathers values the
 * action stored in the request properties, uses any exception in place of the message, and saves
 * the record.
 */
using System;
using System.Web.Http.Filters;
using SelbeLix.WAP.VConnect.Api;
using SelbeLix.WAP.VConnect.Common;

namespace SelbeLix.Api
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    public class CallLogAttribute : ActionFilterAttribute
    {
        private readonly ConfigSetting configSetting;

        public VConnectRepositoryFactory _respositoryfactory;

        public CallLogAttribute()
        {
            configSetting = SelbeLixApi.GetCurrentConfigSetting(System.Web.HttpContext.Current);
            _respositoryfactory = new VConnectRepositoryFactory(configSetting.DbSetting);
        }

        public override void OnActionExecuted(HttpActionExecutedContext actionContext)
        {
            var userId = SelbeLixApi.GetCurrentUserInfo(System.Web.HttpContext.Current).UserId;

            var args = actionContext.Request.Properties;
            string param = null;
            string res = null;
            string subscriptionId = null;
            string action = null;
            bool isError = false;

            // Each key is optional, and a missing one leaves its field null in the saved log.
            if (args.ContainsKey("TargetResourceName"))
                param = args["TargetResourceName"].ToString();
            if (args.ContainsKey("Message"))
                res = args["Message"].ToString();

            if (args.ContainsKey("SubscriptionId"))
                subscriptionId = args["SubscriptionId"].ToString();
            if (args.ContainsKey("CallingMethodName"))
                action = args["CallingMethodName"].ToString();

            // A thrown exception overwrites any "Message" property, so failed calls log the
            // exception text with IsError set.
            if (actionContext.Exception != null)
            {
                res = actionContext.Exception.Message;
                isError = true;
            }

            using (var vci = _respositoryfactory.Create())
            {
                // Each record gets a fresh GUID tracking id and a UTC timestamp.
                var callLog = new SelbeLix.WAP.VConnect.Api.Data.CallLogData
                {
                    TrackingId = Guid.NewGuid().ToString(),
                    SubscriptionId = subscriptionId,
                    CallingUserId = userId,
                    CallingMethodName = action,
                    TargetResourceName = param,
                    IsError = isError,
                    Message = res,
                    Timestamp = DateTime.UtcNow
                };
                vci.CallLogs.Add(callLog);
                vci.SaveChanges();
            }
        }
    }
}
