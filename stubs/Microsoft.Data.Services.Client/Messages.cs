// Stands in for WCF Data Services 5 (Microsoft.Data.Services.Client), System.Data.Services.Client:
// the request message and event args the SPF/VMM callers hook, SaveChanges' responses and the
// client exception they inspect.
using System.Collections.Generic;
using System.Net;

namespace System.Data.Services.Client
{
    public abstract class DataServiceClientRequestMessage
    {
        public abstract void SetHeader(string headerName, string headerValue);
    }

    public class HttpWebRequestMessage : DataServiceClientRequestMessage
    {
        public HttpWebRequestMessage(HttpWebRequest request)
        {
            HttpWebRequest = request;
        }

        public HttpWebRequest HttpWebRequest { get; private set; }

        public override void SetHeader(string headerName, string headerValue)
        {
            HttpWebRequest.Headers[headerName] = headerValue;
        }
    }

    public class SendingRequest2EventArgs : EventArgs
    {
        public SendingRequest2EventArgs(DataServiceClientRequestMessage requestMessage)
        {
            RequestMessage = requestMessage;
        }

        public DataServiceClientRequestMessage RequestMessage { get; private set; }
    }

    public class OperationResponse
    {
        public OperationResponse(int statusCode)
        {
            StatusCode = statusCode;
            Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        public IDictionary<string, string> Headers { get; private set; }

        public int StatusCode { get; private set; }
    }

    public sealed class DataServiceResponse : IEnumerable<OperationResponse>
    {
        private readonly List<OperationResponse> _responses;

        public DataServiceResponse(List<OperationResponse> responses)
        {
            _responses = responses;
            BatchStatusCode = 200;
        }

        public int BatchStatusCode { get; private set; }

        public IEnumerator<OperationResponse> GetEnumerator()
        {
            return _responses.GetEnumerator();
        }

        Collections.IEnumerator Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class DataServiceClientException : InvalidOperationException
    {
        public DataServiceClientException(string message, int statusCode) : base(message)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; private set; }
    }

    /// <summary>
    /// The real DataServiceQueryException also exposes the query's Response. This stub carries only
    /// a message and an inner exception, so the status code can be read only from an inner
    /// DataServiceClientException.
    /// </summary>
    public sealed class DataServiceQueryException : InvalidOperationException
    {
        public DataServiceQueryException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
