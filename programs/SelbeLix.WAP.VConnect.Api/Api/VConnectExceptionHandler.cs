/*
 * Turns any exception thrown by a Web API action into a 409 Conflict response carrying an
 * HttpError, after first writing an event-log entry with the request's method, URI, client address
 * and headers. OnException decides whether to log, then calls PrepareRequestInformation, which
 * fills a JobSettings with request data and passes the headers to LogRequestHeaderDetails. The
 * static _showErrors flag, set from the ShowErrors app setting on every construction, controls
 * whether the stack trace and full exception text reach the client and whether inner exception
 * messages are joined into the message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Web.Http.Filters;
using SelbeLix.WAP.Common;

namespace SelbeLix.Api
{
    public class VConnectExceptionHandler : ExceptionFilterAttribute
    {
        //Define to always show exception message
        private static bool _showErrors = false;

        /// <summary>
        /// bool.TryParse leaves false for a value it can't parse, so only a case-insensitive "true"
        /// such as "True" turns details on; because the field is static, every new instance
        /// rewrites it for all instances.
        /// </summary>
        public VConnectExceptionHandler() : base()
        {
            bool.TryParse(Utils.TryGetAppSetting("ShowErrors", "false"), out _showErrors);
        }

        public override void OnException(HttpActionExecutedContext context)
        {
            Exception baseException = context.Exception;
            // Other exception types are always logged. A SelbeLixOpError is logged only when it
            // has a non-blank LogMessage.
            var handled = true;

            SelbeLixOpError selbeLixOpError = null;
            bool isSelbeLixOpError = baseException is SelbeLixOpError;
            if (isSelbeLixOpError)
            {
                selbeLixOpError = (SelbeLixOpError)baseException;
                handled = !string.IsNullOrWhiteSpace(selbeLixOpError.LogMessage);
            }

            if (handled)
            {
                // Request details are gathered only when an entry will be written, so an unlogged
                // error costs no header walk.
                var info = PrepareRequestInformation(context.Request);
                string selbeLixInfo = String.Empty;
                if (isSelbeLixOpError)
                {
                    // A custom error adds its LogMessage through a resource format string; for any
                    // other exception this part stays empty.
                    selbeLixInfo = string.Format(ResourceStringDecoder.GetString(690814448), selbeLixOpError.LogMessage);
                }
                // Arguments are positional and must line up with the resource format's
                // placeholders: label (absolute URI), tag (client address), exception, custom
                // info, request URI, then source.
                EventLogLogger.LogError(string.Format(ResourceStringDecoder.GetString(690814421), info.Label, info.Tag, baseException, selbeLixInfo, context.Request.RequestUri, info.Source));
            }

            // The flag sent to the client is always false for SelbeLixOpError, even when
            // ShowErrors is on.
            bool showErrors = !isSelbeLixOpError && _showErrors;
            string errorMessage = baseException.Message;
            // With ShowErrors off, the message joins the messages of every exception
            // FlattenHierarchy yields, using a resource separator; for example, an outer "Save
            // failed" wrapping "Timeout" gives both texts instead of only "Save failed". With it
            // on, only the top-level message is kept, because the full text is sent separately.
            if (!_showErrors)
            {
                List<string> messages = SelbeLixExtensions.FlattenHierarchy(baseException).Select(ex => ex.Message).ToList();
                errorMessage = string.Join(ResourceStringDecoder.GetString(690814032), messages);
            }

            // StackTrace and FullExceptionMessage are null unless ShowErrors is set, while
            // ClassName and IsCustom are always sent, so the client can tell custom errors apart.
            HttpError err = new HttpError(string.Format(ResourceStringDecoder.GetString(690813992), errorMessage))
            {
                { "StackTrace", _showErrors ? baseException.StackTrace : null },
                { "ClassName", baseException.GetType().FullName },
                { "IsCustom", isSelbeLixOpError },
                { "ShowErrors", showErrors },
                { "FullExceptionMessage", _showErrors ? baseException.ToString() : null }
            };

            // Every exception, whatever its type, maps to 409 Conflict, so clients must read the
            // body rather than the status to learn what failed.
            context.Response = context.Request.CreateErrorResponse(HttpStatusCode.Conflict, err);
            context.Response.ReasonPhrase = ResourceStringDecoder.GetString(690814081);
        }

        /// <summary>
        /// Method to load client and request information.
        /// </summary>
        private JobSettings PrepareRequestInformation(HttpRequestMessage request)
        {
            // HttpContext.Current is null outside an ASP.NET request context, and in that case a
            // fixed resource string is recorded as the client address.
            string hostAddress = System.Web.HttpContext.Current != null
                ? System.Web.HttpContext.Current.Request.UserHostAddress
                : ResourceStringDecoder.GetString(690799484);

            JobSettings info = new JobSettings();
            // Name holds the HTTP verb, Label the absolute URI and Tag the client address;
            // OnException's log entry reads Label and Tag.
            info.Name = request.Method.Method;
            info.Label = request.RequestUri.AbsoluteUri;
            info.Tag = hostAddress;

            LogRequestHeaderDetails(info, request.Headers);

            if (request.Content != null)
            {
                request.Content.ReadAsByteArrayAsync()
                    .ContinueWith(
                        (taskBodyBytes) =>
                        {
                            return info;
                        }
                    );
            }

            // Returns as soon as the headers are collected; nothing from the request body is added
            // to info.
            return info;
        }

        /// <summary>
        /// Method to log information from the request header sent by client.
        /// </summary>
        private void LogRequestHeaderDetails(JobSettings info, HttpRequestHeaders requestHeader)
        {
            // Each header, including one with no values, becomes one Items entry combining its
            // name and values.
            foreach (KeyValuePair<string, IEnumerable<string>> keyValue in requestHeader)
            {
                StringBuilder values = new StringBuilder();
                if (keyValue.Value != null)
                {
                    foreach (string value in keyValue.Value)
                    {
                        // The separator goes only between values, so values "a" and "b" become
                        // "a", separator, "b", and a single value is left as it is.
                        if (values.Length > 0)
                        {
                            values.Append(ResourceStringDecoder.GetString(690799438));
                        }
                        values.Append(value);
                    }
                }

                // Matched case-insensitively, and the joined values are replaced by "***", so the
                // header's credentials are not written to the log.
                if (string.Equals(keyValue.Key, "Authorization", StringComparison.OrdinalIgnoreCase))
                {
                    values.Clear();
                    values.Append("***");
                }

                // The entry is formatted from a resource format string with the header name first
                // and the joined values second.
                info.Items.Add(string.Format(ResourceStringDecoder.GetString(690799431), keyValue.Key, values.ToString()));
            }
        }
    }
}
