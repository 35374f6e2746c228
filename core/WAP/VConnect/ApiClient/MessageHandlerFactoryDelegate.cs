using System.Net.Http;

namespace SelbeLix.WAP.VConnect.ApiClient
{
    /// <summary>
    /// Builds a fresh message handler (for example a bearer-token handler chain) for each HttpClient a client creates.
    /// </summary>
    public delegate HttpMessageHandler MessageHandlerFactoryDelegate();
}
