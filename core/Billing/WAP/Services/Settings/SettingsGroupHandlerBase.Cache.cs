using System.Linq;

namespace SelbeLix.Billing.WAP.Services.Settings
{
    abstract partial class SettingsGroupHandlerBase<T>
    {
        /// <summary>
        /// Drops every cached Web API response, so that settings read through the API are fresh.
        /// </summary>
        protected void RemoveAllWebApiCache()
        {
            if (CacheProvider == null)
            {
                return;
            }
            foreach (var key in CacheProvider.AllKeys.ToList())
            {
                CacheProvider.Remove(key);
            }
        }
    }
}
