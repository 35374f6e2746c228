// Stands in for the licensing server (none can be had here), on 127.0.0.1 at the address its creator gives: the billing
// API's online activation (its LMPUrl setting) and the vConnect API's activate, trial, extend, confirm e-mail and
// announcement calls (its SelbeLixLicenseServerUrl setting). It grants nothing, ever: every call is answered with a
// refusal in the shape its caller reads - an activation with an error message, a trial, extension or e-mail confirmation
// not successful with a message, announcements with none. It holds no key and returns no licence text.
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace LicensingServer
{
    public sealed class LicensingServerStandIn : IDisposable
    {
        /// <summary>The reason given with every refusal.</summary>
        public const string Refusal = "The licensing server can't be reached from this installation; no licence is granted.";

        private readonly HttpListener _listener = new HttpListener();

        /// <summary>Listens on the given address (http://127.0.0.1:PORT/).</summary>
        public LicensingServerStandIn(string url)
        {
            _listener.Prefixes.Add(url);
            _listener.Start();
            Task.Run(Loop);
        }

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                var body = ctx.Request.Url.AbsolutePath.TrimEnd('/').EndsWith("/announcements", StringComparison.OrdinalIgnoreCase)
                    ? new JObject()
                    : new JObject { ["Status"] = "ActivationFailedDuetoUnavailableLicense", ["ErrorMessage"] = Refusal, ["IsSuccess"] = false, ["Message"] = Refusal };
                var bytes = Encoding.UTF8.GetBytes(body.ToString());
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
