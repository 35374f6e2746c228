/*
 * Lazily creates one shared OData VMM client for the configured endpoint and credentials, reuses
 * it on later calls, and sets every request it sends to authenticate up front.
 */
using SelbeLix.Billing.SpfService;
using SelbeLix.WAP.Billing.Common.Settings;
using System.Net;

namespace SelbeLix.Billing.SpfClient
{
    public class SpfConnectionProvider
    {
        /// <summary>
        /// Volatile so the unlocked null check in GetVmm sees a client published by another thread.
        /// </summary>
        volatile VMM _vmm;
        private string _spfVmmUrl;
        readonly object _updateVmmLock = new object();
        private SpfServerSettings _settings = null;

        public SpfConnectionProvider(SpfServerSettings settings)
        {
            _settings = settings;
        }
        /// <summary>
        /// An explicitly set URL wins; otherwise a base ending in SC2012R2, compared
        /// case-insensitively, gets the VMM OData service path appended, and any other base is used
        /// unchanged.
        /// </summary>
        public string SpfVmmUrl
        {
            get
            {
                var spfService = _settings;
                if (!string.IsNullOrEmpty(_spfVmmUrl))
                    return _spfVmmUrl;
                string serviceUrl = spfService.SpfBaseUrl;
                if (serviceUrl.EndsWith("SC2012R2", System.StringComparison.OrdinalIgnoreCase))
                    serviceUrl += "/VMM/Microsoft.Management.Odata.svc";
                return serviceUrl;
            }
            set { _spfVmmUrl = value; }
        }
        public VMM GetVmm()
        {
            if (_vmm != null)
            {
                return _vmm;
            }
            lock (_updateVmmLock)
            {
                // Checked again inside the lock because another thread may have created the client
                // while this one waited.
                if (_vmm != null)
                {
                    return _vmm;
                }
                // The domain goes into the credential only when one is configured.
                _vmm = new VMM(new System.Uri(SpfVmmUrl))
                {
                    Credentials = string.IsNullOrEmpty(_settings.Domain) ? (ICredentials)new NetworkCredential(_settings.UserName, _settings.Password) : new NetworkCredential(_settings.UserName, _settings.Password, _settings.Domain)
                };
                _vmm.SendingRequest2 += SendingRequest2;
            }
            return _vmm;
        }
        /// <summary>
        /// Sets PreAuthenticate on each outgoing request so credentials can be sent without waiting
        /// for a challenge.
        /// </summary>
        void SendingRequest2(object sender, System.Data.Services.Client.SendingRequest2EventArgs e)
        {
            ((System.Data.Services.Client.HttpWebRequestMessage)e.RequestMessage).HttpWebRequest.PreAuthenticate = true;
        }
    }
}
