/*
 * Fetches the stored WAP server connection settings and returns them as a new WapServerInfoOut,
 * copying the server, user name, password and integrated-security flag.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Common;

namespace SelbeLix.Billing.WAP.Services
{
    public class ResetUsageService
    {
        
        private readonly ISelbeLixBillingRepositoryFactory _repositoryFactory;
        public ResetUsageService(ISelbeLixBillingRepositoryFactory repositoryFactory)
        {
            _repositoryFactory = repositoryFactory;
        }

        public WapServerInfoOut GetWapServerInfo()
        {
            using (var repo = _repositoryFactory.Create())
            {                
                var wapServerInfoOut = repo.GetWapServerInfo();
                // Missing settings are treated as an operator error rather than an empty result.
                // Callers never receive null; instead SelbeLixOpError tells the user to fill in
                // the settings tab.
                if (wapServerInfoOut == null)
                {
                    throw new SelbeLixOpError("Please enter Wap Server settings under settings tab");
                }
                return new WapServerInfoOut()
                {
                    WapServer=wapServerInfoOut.WapServer,
                    WapServerUserName=wapServerInfoOut.WapServerUserName,
                    WapServerPassword=wapServerInfoOut.WapServerPassword,
                    IsIntegratedSecurity=wapServerInfoOut.IsIntegratedSecurity
                };                
            }
        }

    }
}
