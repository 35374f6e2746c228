/*
 * Turns an exception thrown by a Web API action into an error response with an
 * ErrorResponseMessage body, after tracing it through the logger given to the constructor.
 * OnException passes a non-null exception to HandleException. HandleException answers a timeout
 * with 408, unwraps an AggregateException, and then picks the status and message. A
 * ResourceProviderException keeps its own status and message, while anything else becomes 500 with
 * a generic message.
 */
namespace SelbeLix.AzureStack.Billing.RP.Web.Common
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Web.Http.Filters;
    using SelbeLix.AzureStack.Billing.RP.Web.ErrorHandling;
    using SelbeLix.AzureStack.Billing.Resources.Service;
    using Microsoft.Azure.ResourceProvider.Common.Exceptions;
    using Microsoft.Azure.ResourceProvider.Common.Tracing;
    using Microsoft.Azure.ResourceProvider.Contracts;
    using Microsoft.Azure.ResourceProvider.Routing.Extensions;
    using Microsoft.Azure.ResourceProvider.WebApiLayer.Helpers;

    /// <summary>
    /// Exception filter attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ResourceProviderExceptionFilterAttribute : ExceptionFilterAttribute
    {
        /// <summary>
        /// Trace logger.
        /// </summary>
        private readonly TraceLogger traceLogger;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceProviderExceptionFilterAttribute"/> class.
        /// </summary>
        /// <param name="traceLogger">The trace logger.</param>
        public ResourceProviderExceptionFilterAttribute(TraceLogger traceLogger)
        {
            this.traceLogger = traceLogger;
        }

        /// <summary>
        /// Raises the exception event.
        /// </summary>
        /// <param name="actionExecutedContext">The context for the action.</param>
        public override void OnException(HttpActionExecutedContext actionExecutedContext)
        {
            // With no context or no exception, the base class handles the call. Otherwise the
            // built response replaces whatever the action produced.
            if (actionExecutedContext != null && actionExecutedContext.Exception != null)
            {
                actionExecutedContext.Response = this.HandleException(actionExecutedContext.Exception, actionExecutedContext.Request);
            }
            else
            {
                base.OnException(actionExecutedContext);
            }
        }

        /// <summary>
        /// Handles the exception and builds response.
        /// </summary>
        /// <param name="exception">The exception to be handled.</param>
        /// <param name="request">The http request.</param>
        /// <returns>The Http response.</returns>
        private HttpResponseMessage HandleException(Exception exception, HttpRequestMessage request)
        {
            // The request method followed by the absolute request URI, which is appended to every
            // trace and error message below.
            string requestUrl = string.Format("{0} {1}", request.Method, request.RequestUri.AbsoluteUri);

            TraceContext traceContext = new TraceContext(this.traceLogger);
            // Checked before unwrapping, so only a bare TimeoutException gets 408 with code
            // ServiceUnavailable. A timeout inside an AggregateException goes through the
            // flattening below instead.
            if (exception is TimeoutException)
            {
                TimeoutException timeoutException = exception as TimeoutException;
                traceContext.Critical(new TraceMessage(string.Format("Timeout Exception: {0}. Request URL {1}", timeoutException.Message, requestUrl)), timeoutException);
                var timeoutResponseMessage = new ErrorResponseMessage(Constants.ErrorCodes.ServiceUnavailable, ErrorMessages.ServiceUnavailable);
                return request.CreateResponse(HttpStatusCode.RequestTimeout, timeoutResponseMessage);
            }

            if (exception is AggregateException)
            {
                exception = (exception as AggregateException).FlattenToResourceProviderException();
            }

            if (exception is ResourceProviderException)
            {
                var providerException = exception as ResourceProviderException;
                // Provider exceptions are traced at Info without the exception object. Everything
                // else is traced as Critical with the exception attached.
                traceContext.Info(new TraceMessage(string.Format("Provider Exception: {0}. Request URL {1}", providerException.Message, requestUrl)));
            }
            else
            {
                traceContext.Critical(new TraceMessage(string.Format("Exception: {0}. Request URL {1}", exception.Message, requestUrl)), exception);
            }

            HttpStatusCode code = (exception as ResourceProviderException)?.HttpStatusCode ?? HttpStatusCode.InternalServerError;
            // Only ResourceProviderException messages reach the client; the text of other
            // exceptions stays in the trace.
            string clientMessage = exception is ResourceProviderException ? exception.Message : "An internal server error occurred.";
            string errorMessage = string.Format("MAS Billing RP exception: {0}\nRequest URI: {1}", clientMessage, requestUrl);
            // The error code is the status enum name, not a code from Constants.ErrorCodes. For
            // example, a provider exception with HttpStatusCode.BadRequest and message "Bad id"
            // yields status 400, code "BadRequest" and message "MAS Billing RP exception: Bad id",
            // followed by a newline and "Request URI: " with the method and URI.
            var responseMessage = new ErrorResponseMessage(code.ToString(), errorMessage);
            return request.CreateResponse(code, responseMessage);
        }
    }
}
