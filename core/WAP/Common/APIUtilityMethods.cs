/*
 * Turns unhandled Web API exceptions into logged entries and 409 Conflict error responses.
 * OnException skips exceptions that already carry a response. It then decides whether to log,
 * gathers request details into an ApiLoggingInfo through ExtractLoggingInfoFromRequest and
 * ExtractMessageHeadersIntoLoggingInfo, and writes them with Log.WriteError. Finally it builds an
 * HttpError whose stack-trace fields depend on ShowStackTraceInUI, a static flag that every
 * constructor call re-reads from app settings, so all instances share the last value read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using System.Net;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.Infra.Common;

namespace SelbeLix.WAP.Common
{
    /// <summary>
    /// Holds the request fields gathered for one error log entry; Headers starts as an empty list
    /// so header lines can be appended without null checks.
    /// </summary>
    internal class ApiLoggingInfo
    {
        public string HttpMethod { get; set; }
        public string RequestUri { get; set; }
        public string ClientIP { get; set; }
        public List<string> Headers { get; set; }
        public string BodyContent { get; set; }
        public ApiLoggingInfo()
        {
            Headers = new List<string>();
        }
    }


    public class SelbeLixExceptionHandler : ExceptionFilterAttribute
    {
        /// <summary>
        /// Static, so it is shared by every filter instance; bool.TryParse leaves it false when the
        /// setting is missing or is not a boolean.
        /// </summary>
        private static bool ShowStackTraceInUI;

        public SelbeLixExceptionHandler()
        {
            bool.TryParse(Utils.TryGetAppSetting("ShowStackTraceInUI", ""), out ShowStackTraceInUI);
        }

        public override void OnException(HttpActionExecutedContext context)
        {
            Exception exception = context.Exception;

            // An HttpResponseException already holds the response meant for the client, so it is
            // neither logged nor replaced.
            if (exception is HttpResponseException)
            {
                return;
            }

            bool toLog = true;
            SelbeLixOpError caOpError = null;

            var isExceptionTypeOpError = exception is SelbeLixOpError;

            if (isExceptionTypeOpError)
            {
                caOpError = exception as SelbeLixOpError;
                // An op error with a blank LogMessage counts as an expected user error and is not
                // logged; one with a LogMessage is logged, and that message is added to the entry.
                toLog = !string.IsNullOrWhiteSpace(caOpError.LogMessage);
            }                    
            

            if (toLog)
            {
                var loggingInfo = ExtractLoggingInfoFromRequest(context.Request);
                
                var opErrorLog = string.Empty;
                
                if(isExceptionTypeOpError)
                {
                    opErrorLog = string.Format("Op Error Message: {0}\n", caOpError.LogMessage);
                }

                string requestLog = string.Format("{0} {1}\n{2}", loggingInfo.HttpMethod, loggingInfo.RequestUri, string.Join("\n", loggingInfo.Headers));
                
                string errorLogMessage = string.Format("API - Unhandled exception occurred.\nRequest URL:{0}\nClient IP:{1}\nException:\n{2}\n{3}Request:\n{4}\nRequest Body:\n{5}\n",
                loggingInfo.RequestUri, loggingInfo.ClientIP, exception.ToString(), opErrorLog, requestLog, loggingInfo.BodyContent);

                Log.WriteError(this.GetType().Name, errorLogMessage);
            }

            

            // prepare the response to be returned back to the client
            bool indicateTCStacktrace = !isExceptionTypeOpError && ShowStackTraceInUI;
            var exceptionMsg = exception.Message;

            // With stack traces hidden, the client instead gets every message that
            // FlattenHierarchy yields, one per line, with null messages turned into empty lines.
            if (!ShowStackTraceInUI && exception != null)
            {
                var messages = exception.FlattenHierarchy().Select(x => x.Message ?? string.Empty).ToList();
                exceptionMsg = string.Join("\n", messages);

            }

            // The "ShowStackTraceInUI" entry is true only for non-op errors while the setting is
            // on, whereas StackTrace and FullException are filled for every exception while it is
            // on.
            var error = new HttpError("Billing API service encountered an error: " + exceptionMsg)
                            {
                                         {"ExceptionMessage", exceptionMsg},
                                         {"StackTrace", ShowStackTraceInUI ? exception.StackTrace : null},
                                         {"ExceptionType", exception.GetType().FullName},
                                         {"IsRegularUserError", isExceptionTypeOpError},
                                         {"ShowStackTraceInUI", indicateTCStacktrace},
                                         {"FullException", ShowStackTraceInUI ? exception.ToString() : null}
                 };

            

            try
            {
                // Every exception that reaches this point maps to 409 Conflict. Line breaks are
                // stripped from the reason phrase because an HTTP status line cannot contain them,
                // and a null message gives a null phrase.
                context.Response = context.Request.CreateErrorResponse(HttpStatusCode.Conflict, error);
                context.Response.ReasonPhrase = exception.Message?.Replace("\r\n", "").Replace("\n", "");
            }
            catch (Exception exLocal)
            {
                // A failure while building the response is swallowed unless IsFatal reports it, so
                // the filter does not throw for ordinary errors.
                if (exLocal.IsFatal())
                {
                    throw;
                }
            }

        }

        private ApiLoggingInfo ExtractLoggingInfoFromRequest(HttpRequestMessage request)
        {
            ApiLoggingInfo info = new ApiLoggingInfo();
            info.HttpMethod = request.Method.Method;
            info.RequestUri = request.RequestUri.AbsoluteUri;
            info.ClientIP = (HttpContext.Current != null) ? HttpContext.Current.Request.UserHostAddress : "0.0.0.0";
            ExtractMessageHeadersIntoLoggingInfo(info, request.Headers);

            if (request.Content != null)
            {
                // The body is read asynchronously, and the continuation assigns BodyContent into
                // the same info object once the bytes arrive, decoded as UTF-8.
                request.Content.ReadAsByteArrayAsync()
                              .ContinueWith(task =>
                                  {
                                      info.BodyContent = Encoding.UTF8.GetString(task.Result);
                                      return info;
                                  });
            }

            return info;
        }

        private void ExtractMessageHeadersIntoLoggingInfo(ApiLoggingInfo info, HttpRequestHeaders headers)
        {
            foreach (var h in headers)
            {
                // The Authorization value is masked so credentials stay out of the log; the key is
                // kept to show the header was sent. The match ignores case.
                if (string.Equals(h.Key, "Authorization", StringComparison.OrdinalIgnoreCase))
                {
                    info.Headers.Add($"{h.Key}: ***");
                    continue;
                }

                // Multiple values for one header are joined with ", ", so Accept values text/xml
                // and application/json give "Accept: text/xml, application/json".
                var value = new StringBuilder();
                if (h.Value != null)
                {
                    foreach (var headerValue in h.Value)
                    {
                        if (value.Length > 0)
                        {
                            value.Append(", ");
                        }

                        value.Append(headerValue);
                    }
                }

                info.Headers.Add($"{h.Key}: {value.ToString()}");
            }
        }
    }
}
