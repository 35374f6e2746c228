// Stand-in for the Windows Azure Pack sample WCF bearer-token behaviour (Microsoft.WindowsAzurePack.Samples.BearerTokenMessageInspector):
// puts the bearer token on every request a WCF REST client sends.
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Microsoft.WindowsAzurePack.Samples
{
    public class BearerTokenMessageInspector : IClientMessageInspector, IEndpointBehavior
    {
        readonly string token;

        public BearerTokenMessageInspector(string token) { this.token = token; }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            object value;
            HttpRequestMessageProperty http;
            if (request.Properties.TryGetValue(HttpRequestMessageProperty.Name, out value)) http = (HttpRequestMessageProperty)value;
            else request.Properties.Add(HttpRequestMessageProperty.Name, http = new HttpRequestMessageProperty());
            http.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;
            return null;
        }

        public void AfterReceiveReply(ref Message reply, object correlationState) { }
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { clientRuntime.MessageInspectors.Add(this); }
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) { }
        public void Validate(ServiceEndpoint endpoint) { }
    }
}
