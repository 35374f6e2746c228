// Stand-in for Microsoft.AspNet.WebApi.Cors: EnableCors(policy) answers CORS preflight requests and
// adds the Access-Control-Allow-* headers to responses for the origins, headers and methods allowed.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Cors;

namespace System.Web.Http.Cors
{
    /// <summary>
    /// Unlike Web API's CORS engine, this stub never checks the requested headers against Headers,
    /// so it does not refuse a preflight for them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public sealed class EnableCorsAttribute : Attribute
    {
        public EnableCorsAttribute(string origins, string headers, string methods)
        {
            Origins = origins;
            Headers = headers;
            Methods = methods;
        }

        public string Origins { get; }
        public string Headers { get; }
        public string Methods { get; }

        private static bool Allows(string list, string value) =>
            list == "*" || list.Split(',').Any(i => string.Equals(i.Trim(), value, StringComparison.OrdinalIgnoreCase));

        internal bool AllowsOrigin(string origin) => Allows(Origins, origin);
        internal bool AllowsMethod(string method) => Allows(Methods, method);
    }

    internal sealed class CorsMessageHandler : DelegatingHandler
    {
        private readonly EnableCorsAttribute policy;

        public CorsMessageHandler(EnableCorsAttribute policy) { this.policy = policy; }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var origin = request.Headers.TryGetValues("Origin", out var o) ? o.FirstOrDefault() : null;
            if (origin == null || !policy.AllowsOrigin(origin))
                return await base.SendAsync(request, cancellationToken);

            if (request.Method == HttpMethod.Options && request.Headers.TryGetValues("Access-Control-Request-Method", out var m))
            {
                var preflight = request.CreateResponse(policy.AllowsMethod(m.First()) ? HttpStatusCode.OK : HttpStatusCode.BadRequest);
                if (preflight.IsSuccessStatusCode)
                {
                    preflight.Headers.Add("Access-Control-Allow-Origin", policy.Origins == "*" ? "*" : origin);
                    preflight.Headers.Add("Access-Control-Allow-Methods", policy.Methods == "*" ? m.First() : policy.Methods);
                    if (request.Headers.TryGetValues("Access-Control-Request-Headers", out var h))
                        preflight.Headers.Add("Access-Control-Allow-Headers", policy.Headers == "*" ? string.Join(",", h) : policy.Headers);
                }
                return preflight;
            }

            var response = await base.SendAsync(request, cancellationToken);
            response.Headers.Add("Access-Control-Allow-Origin", policy.Origins == "*" ? "*" : origin);
            return response;
        }
    }
}

namespace System.Web.Http
{
    public static class CorsHttpConfigurationExtensions
    {
        /// <summary>
        /// Here one global policy serves every request; Web API also honours [EnableCors] on
        /// controllers and actions.
        /// </summary>
        public static void EnableCors(this HttpConfiguration httpConfiguration, EnableCorsAttribute defaultPolicyProvider) =>
            httpConfiguration.MessageHandlers.Add(new CorsMessageHandler(defaultPolicyProvider));
    }
}
