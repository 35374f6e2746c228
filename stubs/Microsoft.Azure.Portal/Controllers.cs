// Stand-in for the Windows Azure Pack portal extension controller base and its helpers (Microsoft.Azure.Portal,
// Microsoft.Azure.Portal.Controllers, Microsoft.Azure.Portal.ExtensionCore): JSON data-set answers, argument checks and
// the exception filter that turns an action's exception into a JSON error.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using Microsoft.Azure.Portal.ExtensionCore;

namespace Microsoft.Azure.Portal.ExtensionCore
{
    /// <summary>The portal's call context posted with a data-set request.</summary>
    public class ExpCallContext { }

    /// <summary>An error an action answers as JSON with the given status.</summary>
    public class JsonException : Exception
    {
        public JsonException(string message, Exception innerException, HttpStatusCode statusCode) : base(message, innerException) { StatusCode = statusCode; }
        public HttpStatusCode StatusCode { get; private set; }
    }
}

namespace Microsoft.Azure.Portal
{
    /// <summary>An error met while gathering part of a data set; the rest is still answered.</summary>
    public class PartialDataError
    {
        public PartialDataError(string message, Exception exception) { Message = message; ExceptionMessage = exception?.Message; }
        public string Message { get; private set; }
        public string ExceptionMessage { get; private set; }
    }

    public static class JavaScriptSerializerExtensions
    {
        public static JavaScriptSerializer CreateJavaScriptSerializer() { return new JavaScriptSerializer { MaxJsonLength = int.MaxValue }; }
    }

    /// <summary>Marks an action that takes posts without the portal's anti-forgery token.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
    public sealed class DoNotValidateAntiForgeryTokenAttribute : Attribute { }

    /// <summary>Answers an action's exception as JSON: { message }, status 500 or the JsonException's status.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
    public sealed class PortalExceptionHandlerAttribute : FilterAttribute, IExceptionFilter
    {
        public void OnException(ExceptionContext filterContext)
        {
            var jsonEx = filterContext.Exception as JsonException;
            filterContext.HttpContext.Response.TrySkipIisCustomErrors = true;
            filterContext.HttpContext.Response.StatusCode = (int)(jsonEx != null ? jsonEx.StatusCode : HttpStatusCode.InternalServerError);
            filterContext.Result = new JsonResult { Data = new { message = filterContext.Exception.Message }, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            filterContext.ExceptionHandled = true;
        }
    }

    public static class Requires
    {
        public static ArgumentRequirements<T> Argument<T>(string name, T value) { return new ArgumentRequirements<T>(name, value); }
    }

    public sealed class ArgumentRequirements<T>
    {
        static readonly Regex Email = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        readonly string name;
        readonly T value;

        public ArgumentRequirements(string name, T value) { this.name = name; this.value = value; }

        public ArgumentRequirements<T> NotNull()
        {
            if (value == null) throw new ArgumentNullException(name);
            return this;
        }

        public ArgumentRequirements<T> NotNullOrEmpty()
        {
            NotNull();
            if (value is string && ((string)(object)value).Length == 0) throw new ArgumentException("Value cannot be empty.", name);
            return this;
        }

        public ArgumentRequirements<T> ValidSubscriptionId()
        {
            Guid g;
            if (value != null && !Guid.TryParse(value.ToString(), out g)) throw new ArgumentException("Not a valid subscription id.", name);
            return this;
        }

        public ArgumentRequirements<T> ValidMaxLength(int maxLength)
        {
            if (value != null && value.ToString().Length > maxLength) throw new ArgumentException("Longer than " + maxLength + " characters.", name);
            return this;
        }

        public ArgumentRequirements<T> ValidEmailAddress()
        {
            if (value != null && !Email.IsMatch(value.ToString())) throw new ArgumentException("Not a valid e-mail address.", name);
            return this;
        }
    }
}

namespace Microsoft.Azure.Portal.Controllers
{
    /// <summary>Base of portal extension controllers.</summary>
    public abstract class ExtensionController : Controller
    {
        /// <summary>A data set for a portal grid: { data, isComplete, partialErrors }.</summary>
        protected JsonResult JsonDataSet(object data, bool isComplete = true, IEnumerable<PartialDataError> partialErrors = null)
        {
            return new JsonResult
            {
                Data = new { data = data, isComplete = isComplete, partialErrors = partialErrors },
                MaxJsonLength = int.MaxValue,
                JsonRequestBehavior = JsonRequestBehavior.AllowGet
            };
        }
    }
}
