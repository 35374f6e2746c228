// Stands in for the Azure Stack resource-provider SDK's common layer (Microsoft.Azure.ResourceProvider.Common.*,
// .Authorization, .WebApiLayer.*, .Routing.*, Microsoft.WindowsAzure.ResourceStack.Common.*): errors, tracing,
// argument checks, and the check of the certificate that ARM's calls carry.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using Microsoft.Azure.ResourceProvider.Common.Http;
using Microsoft.Azure.ResourceProvider.Common.Tracing;
using Microsoft.Azure.ResourceProvider.Contracts;

namespace Microsoft.Azure.ResourceProvider.Common.Exceptions
{
    using Microsoft.Azure.ResourceProvider.WebApiLayer.Http;

    /// <summary>An error to return to ARM with its code and HTTP status.</summary>
    public class ResourceProviderException : Exception
    {
        public ResourceProviderException(string message, string errorCode, HttpStatusCode httpStatusCode, Exception innerException = null)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
            HttpStatusCode = httpStatusCode;
        }

        public string ErrorCode { get; }
        public HttpStatusCode HttpStatusCode { get; }
    }

    public static class ResourceProviderExceptionExtensions
    {
        public static ErrorResponseMessage CreateErrorResponseMessage(this ResourceProviderException exception, IHttpRequest request)
            => new ErrorResponseMessage(exception.ErrorCode, exception.Message);

        /// <summary>The first ResourceProviderException inside the aggregate, else the aggregate flattened.</summary>
        public static Exception FlattenToResourceProviderException(this AggregateException exception)
        {
            var flat = exception.Flatten();
            return flat.InnerExceptions.OfType<ResourceProviderException>().FirstOrDefault()
                ?? (flat.InnerExceptions.Count == 1 ? flat.InnerExceptions[0] : flat);
        }
    }
}

namespace Microsoft.Azure.ResourceProvider.Common.Validators
{
    public static class ArgumentValidator
    {
        public static void ValidateNotNull(string argumentName, object value)
        {
            if (value == null) throw new ArgumentNullException(argumentName);
        }

        public static void ValidateNotNullOrEmpty(string argumentName, string value)
        {
            if (string.IsNullOrEmpty(value)) throw new ArgumentException("Value cannot be null or empty.", argumentName);
        }
    }
}

namespace Microsoft.Azure.ResourceProvider.Common.Extensions
{
    public static class StringFormatExtensions
    {
        public static string FormatTraceMessage(this string format, params object[] args)
            => args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
    }
}

namespace Microsoft.Azure.ResourceProvider.Common.Tracing
{
    public enum TraceLevel { Critical, Error, Warning, Informational, Verbose }

    public interface ITraceLogger
    {
        void Log(TraceLevel traceLevel, TraceState traceState, TraceMessage traceMessage);
    }

    /// <summary>A message format with its arguments, formatted only when written.</summary>
    public class TraceMessage
    {
        private readonly string format;
        private readonly object[] args;

        public TraceMessage(string format, params object[] args) { this.format = format; this.args = args; }

        public string FormatMessage()
            => args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);

        public override string ToString() => FormatMessage();
    }

    public class TraceLine
    {
        public string FilePath { get; set; }
        public int LineNumber { get; set; }
        public string MemberName { get; set; }
    }

    public class TraceOperation
    {
        public string OperationName { get; set; }
        public string OperationInstanceId { get; set; }
        public string CorrelationId { get; set; }
    }

    public class TraceState
    {
        public TraceLine TraceLine { get; set; }
        public TraceOperation TraceOperation { get; set; }
        public Exception Exception { get; set; }
    }

    /// <summary>Writes messages of one operation to a trace logger, with the caller's file and line.</summary>
    public class TraceContext
    {
        private readonly ITraceLogger logger;
        private readonly TraceOperation operation;

        public TraceContext(ITraceLogger logger, string operationName = null)
        {
            this.logger = logger;
            operation = new TraceOperation { OperationName = operationName, OperationInstanceId = Guid.NewGuid().ToString(), CorrelationId = Guid.NewGuid().ToString() };
        }

        public IDisposable CreateScope()
        {
            Verbose(new TraceMessage("Start of {0}", operation.OperationName));
            return new Scope(() => Verbose(new TraceMessage("End of {0}", operation.OperationName)));
        }

        public void Critical(TraceMessage message, Exception exception = null, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0, [CallerMemberName] string member = null)
            => Write(TraceLevel.Critical, message, exception, file, line, member);
        public void Error(TraceMessage message, Exception exception = null, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0, [CallerMemberName] string member = null)
            => Write(TraceLevel.Error, message, exception, file, line, member);
        public void Warning(TraceMessage message, Exception exception = null, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0, [CallerMemberName] string member = null)
            => Write(TraceLevel.Warning, message, exception, file, line, member);
        public void Info(TraceMessage message, Exception exception = null, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0, [CallerMemberName] string member = null)
            => Write(TraceLevel.Informational, message, exception, file, line, member);
        public void Verbose(TraceMessage message, Exception exception = null, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0, [CallerMemberName] string member = null)
            => Write(TraceLevel.Verbose, message, exception, file, line, member);

        private void Write(TraceLevel level, TraceMessage message, Exception exception, string file, int line, string member)
        {
            logger?.Log(level, new TraceState { TraceLine = new TraceLine { FilePath = file, LineNumber = line, MemberName = member }, TraceOperation = operation, Exception = exception }, message);
        }

        private sealed class Scope : IDisposable
        {
            private Action onDispose;
            public Scope(Action onDispose) { this.onDispose = onDispose; }
            public void Dispose() { onDispose?.Invoke(); onDispose = null; }
        }
    }
}

namespace Microsoft.Azure.ResourceProvider.Common.Http
{
    /// <summary>Makes the HTTP clients the SDK uses (here: plain HttpClient).</summary>
    public class HttpObjectFactory
    {
        public virtual HttpClient CreateHttpClient() => new HttpClient();
    }
}

namespace Microsoft.Azure.ResourceProvider.WebApiLayer.Http
{
    /// <summary>What the authorization check reads of a request.</summary>
    public interface IHttpRequest
    {
        Uri RequestUri { get; }
        string Method { get; }
        IDictionary<string, string> Headers { get; }
        System.Security.Cryptography.X509Certificates.X509Certificate2 ClientCertificate { get; }
    }
}

namespace Microsoft.Azure.ResourceProvider.WebApiLayer.Extensions
{
    using Microsoft.Azure.ResourceProvider.WebApiLayer.Http;
    using System.Security.Cryptography.X509Certificates;
    using System.Web.Http;

    public static class HttpRequestMessageExtensions
    {
        public static IHttpRequest ToIHttpRequest(this HttpRequestMessage request) => new Request(request);

        private sealed class Request : IHttpRequest
        {
            public Request(HttpRequestMessage message)
            {
                RequestUri = message.RequestUri;
                Method = message.Method.Method;
                Headers = message.Headers.ToDictionary(h => h.Key, h => string.Join(",", h.Value), StringComparer.OrdinalIgnoreCase);
                ClientCertificate = message.GetClientCertificate() as X509Certificate2;
            }

            public Uri RequestUri { get; }
            public string Method { get; }
            public IDictionary<string, string> Headers { get; }
            public X509Certificate2 ClientCertificate { get; }
        }
    }
}

namespace Microsoft.Azure.ResourceProvider.Authorization
{
    using Microsoft.Azure.ResourceProvider.WebApiLayer.Http;

    public interface ICertificateAuthorizationProvider
    {
        bool IsInitialized();
        bool IsAuthorized(IHttpRequest request);
    }

    /// <summary>
    /// Plain stand-in for ARM's certificate check: the real provider downloads the signing certificates
    /// from the ARM metadata endpoint and accepts only requests signed by them. There is no ARM here, so
    /// the stand-in is ready at once and accepts every request; it keeps the endpoint and the requests seen.
    /// </summary>
    public class DynamicCertificateAuthorizationProvider : ICertificateAuthorizationProvider, IDisposable
    {
        private readonly ITraceLogger traceLogger;

        public DynamicCertificateAuthorizationProvider(ITraceLogger traceLogger, HttpObjectFactory httpObjectFactory, Uri metadataEndpoint)
        {
            this.traceLogger = traceLogger;
            MetadataEndpoint = metadataEndpoint;
        }

        public Uri MetadataEndpoint { get; }
        public int RequestsChecked { get; private set; }

        public bool IsInitialized() => true;

        public bool IsAuthorized(IHttpRequest request)
        {
            RequestsChecked++;
            return true;
        }

        public void Dispose() { }
    }

    public class CertificateRequestAuthorizationHandler
    {
        private readonly ICertificateAuthorizationProvider provider;

        public CertificateRequestAuthorizationHandler(ICertificateAuthorizationProvider provider) { this.provider = provider; }

        public void ValidateRequestIsAuthorized(IHttpRequest request)
        {
            if (!provider.IsAuthorized(request))
                throw new Common.Exceptions.ResourceProviderException("The client certificate of the request is not authorized.", "AuthorizationFailed", HttpStatusCode.Forbidden);
        }
    }
}

namespace Microsoft.WindowsAzure.ResourceStack.Common.EventSources
{
    /// <summary>An event source that usage and job events are written to.</summary>
    public interface ICommonEventSource
    {
        void Debug(string operationName, string message);
        void Error(string operationName, string message, string exception);
    }
}

namespace Microsoft.WindowsAzure.ResourceStack.Common { internal static class NamespaceMarker { } }
namespace Microsoft.WindowsAzure.ResourceStack.Common.Json { internal static class NamespaceMarker { } }
namespace Microsoft.WindowsAzure.ResourceStack.Common.Extensions { internal static class NamespaceMarker { } }
namespace Microsoft.Azure.ResourceProvider.Common { internal static class NamespaceMarker { } }
namespace Microsoft.Azure.ResourceProvider.Common.Web.DataModel { internal static class NamespaceMarker { } }
namespace Microsoft.Azure.ResourceProvider.Routing { internal static class NamespaceMarker { } }
namespace Microsoft.Azure.ResourceProvider.Routing.Extensions { internal static class NamespaceMarker { } }
namespace Microsoft.Azure.ResourceProvider.Routing.Validators { internal static class NamespaceMarker { } }
namespace Microsoft.Azure.ResourceProvider.WebApiLayer { internal static class NamespaceMarker { } }
namespace Microsoft.Azure.ResourceProvider.WebApiLayer.Helpers { internal static class NamespaceMarker { } }
namespace Microsoft.Azure.ResourceProvider.WebApiLayer.ErrorHandling { internal static class NamespaceMarker { } }
