/*
 * Adapts the CSP service-provider interface to the Partner Center managed SDK, and pairs each
 * remote call with a local CSP repository that stores customer profiles, license logs and an
 * events log. The constructor reads CSP settings from the billing repository's app settings and
 * builds one IAggregatePartner, signed in by application credentials, by user name and password,
 * or by an MFA refresh token; every remote operation here reuses it. Most changing operations
 * follow one order: save a start event, call Partner Center, and on failure log the message, save
 * an error event and throw a new error that carries only that message. On success they update
 * local records and save a success event. Each repository use creates its own instance from a
 * factory and disposes it when its using block ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelbeLix.Csp.Common.Exceptions;
using SelbeLix.Csp.Common.Models;
using SelbeLix.Csp.Persistence.Sql;
using SelbeLix.Csp.Persistence.Sql.Data;
using SelbeLix.Csp.Provider.Api;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Common;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Microsoft.Store.PartnerCenter;
using Microsoft.Store.PartnerCenter.Extensions;
using Microsoft.Store.PartnerCenter.Models;
using Microsoft.Store.PartnerCenter.Models.Analytics;
using Microsoft.Store.PartnerCenter.Models.Customers;
using Microsoft.Store.PartnerCenter.Models.Licenses;
using Microsoft.Store.PartnerCenter.Models.Offers;
using Microsoft.Store.PartnerCenter.Models.Orders;
using Microsoft.Store.PartnerCenter.Models.RateCards;
using Microsoft.Store.PartnerCenter.Models.Subscriptions;
using Microsoft.Store.PartnerCenter.Models.Users;
using Microsoft.Store.PartnerCenter.Subscriptions;



namespace SelbeLix.Csp.Provider.PartnerCenter
{
    /// <summary>
    /// Implements ICspServiceProvider. An instance reads settings once and signs in once in its
    /// constructor, then keeps that partner operations object for its whole lifetime, so settings
    /// changed afterwards are not picked up by an existing instance.
    /// </summary>
    public sealed class ManagedApiServiceProvider : ICspServiceProvider
    {
        #region Constants

        /// <summary>
        /// Public offer identifier paired with the friendly name below. Because these are const
        /// fields, callers in other assemblies copy the values into their own build output when
        /// compiled.
        /// </summary>
        public const string DEFAULT_AZURE_OFFER_ID = "MS-AZR-0146P";
        public const string DEFAULT_AZURE_OFFER_FRIENDLY_NAME = "Microsoft Azure";

        #endregion Constants

        private static object _syncObject = new object();

        #region Data Members

        /// <summary>
        /// The Partner Center entry point, built once during construction and shared by every
        /// remote call. It stays null when the authentication authority endpoint setting is empty,
        /// because InitOperationsInterface returns before building anything.
        /// </summary>
        private IAggregatePartner _partnerOperations;
        /// <summary>
        /// Each method creates a fresh CSP repository from this factory and disposes it at the end
        /// of a using block, so no repository state is shared between calls.
        /// </summary>
        protected ICspRepositoryFactory _cspRepoFactory;
        /// <summary>
        /// Used at construction to load the CSP settings, and again in UpdateCspSubscription to
        /// read the add-on auto-expand setting.
        /// </summary>
        protected ISelbeLixBillingRepositoryFactory _billingRepoFactory;
        /// <summary>
        /// Settings read once in the constructor. Market, credentials, endpoints and the MFA
        /// refresh token all come from this object, not from fresh repository reads.
        /// </summary>
        private CspSettings _cspSettings;
        /// <summary>
        /// Holds either "App" or "App+User", derived from the AuthenticationType setting.
        /// InitOperationsInterface compares it with DefaultAuthenticationType to choose the sign-in
        /// path.
        /// </summary>
        private string authenticationType;
        

        #endregion Data Members

        #region Constructor

        /// <summary>
        /// The order of steps matters: settings must be loaded before authenticationType is
        /// derived, and both are read by InitOperationsInterface. On the user-and-password path the
        /// token request runs synchronously here, so a failed sign-in surfaces as an exception from
        /// the constructor.
        /// </summary>
        public ManagedApiServiceProvider(ISelbeLixBillingRepositoryFactory billingRepoFactory,
            ICspRepositoryFactory cspRepoFactory)
                
        {

            // Explicitly null before InitOperationsInterface, whose guard builds an interface only
            // while this field is null.
            _partnerOperations = null;
            _cspRepoFactory = cspRepoFactory;
            _billingRepoFactory = billingRepoFactory;
            _cspSettings = GetCspSettings(billingRepoFactory);
            // Exact, case-sensitive comparison. Only the value "APPLICATION" maps to "App"; any
            // other value, including null or "application", maps to "App+User".
            if(_cspSettings.AuthenticationType=="APPLICATION")
            {
                authenticationType = "App";
            }
            else
            {
                authenticationType = "App+User";
            }
           InitOperationsInterface();
                        
        }

        #endregion Constructor
        
        /// <summary>
        /// Instantiates operations interface
        /// </summary>
        private void InitOperationsInterface() 
        {            

            // Credentials cannot be built without an authority endpoint, so the method returns and
            // leaves _partnerOperations null.
            if (_cspSettings.AuthenticationAuthorityEndpoint.IsNullOrEmpty())
            {
                return;
            }

            // Keeps the first interface once one exists, so calling this again never replaces live
            // credentials.
            if (_partnerOperations!=null)
            {
                 return;
            }

            // Worked case: AuthenticationType "APPLICATION" gives "App". If
            // DefaultAuthenticationType is also "App", the user branch runs; any other default
            // takes the application branch. Inside the user branch, IsMFAEnabled chooses between
            // refresh-token sign-in and plain password sign-in.
            if (_cspSettings.DefaultAuthenticationType == authenticationType)
            {
                if (_cspSettings.IsMFAEnabled)
                {
                    _partnerOperations = GenerateOperationsInterfaceByUserForMfa();
                }
                else
                {
                    _partnerOperations = GenerateOperationsInterfaceByUser();
                }
            }
            else
            {
                // Any mismatch between DefaultAuthenticationType and the derived value falls back
                // to app-only credentials built from the application id and secret.
                _partnerOperations = GenerateOperationsInterfaceByApp();
            }
        }

        /// <summary>
        /// Generates operation's credentials based on security tokens.
        /// </summary>
        /// <returns></returns>
        private IAggregatePartner GenerateOperationsInterfaceByApp()
        {
            // Uses application id, secret, domain, authority endpoint and Graph endpoint. No user
            // token or refresh callback is involved on this path.
            IPartnerCredentials credentials = PartnerCredentials.Instance.GenerateByApplicationCredentials(
                _cspSettings.AuthenticationApplicationId,
                _cspSettings.ApplicationSecret,
                _cspSettings.Domain,
                _cspSettings.AuthenticationAuthorityEndpoint,
                _cspSettings.AzureActiveDirectoryGraphApiEndpoint);
                return PartnerService.Instance.CreatePartnerOperations(credentials);
        }

        /// <summary>
        /// Signs in with the configured user name and password, then wraps the access token and its
        /// ExpiresOn as the initial token. It also gives the SDK a refresh callback that ignores
        /// the expired token passed in and repeats the full password sign-in.
        /// </summary>
        private IAggregatePartner GenerateOperationsInterfaceByUser()
        {
            var partnerCenterAsAppAggregateAuthResult = LoginUserToAad();

            IPartnerCredentials credentials = PartnerCredentials.Instance.GenerateByUserCredentials(
            _cspSettings.AuthenticationApplicationId,
            new AuthenticationToken(
            partnerCenterAsAppAggregateAuthResult.AccessToken, partnerCenterAsAppAggregateAuthResult.ExpiresOn),
            async (token) =>
            {
                // LoginUserToAad blocks on its own task before anything is awaited. The StartNew
                // wrapper then only hands an already obtained token back through a task.
                var refreshed = LoginUserToAad();
                return await Task.Factory.StartNew(() => new AuthenticationToken(refreshed.AccessToken, refreshed.ExpiresOn));
            });

            return PartnerService.Instance.CreatePartnerOperations(credentials) ;
        }
        /// <summary>
        /// Creates partner creditials from refresh token.
        /// </summary>
        /// <returns></returns>
        private IAggregatePartner GenerateOperationsInterfaceByUserForMfa()
        {
            // One request object is built here and captured by the refresh callback below. Every
            // later refresh therefore exchanges the same refresh token from settings, not a token
            // returned by an earlier exchange.
            var mfaRequest = new MFAParams
            {
                AuthenticationApplicationId = _cspSettings.AuthenticationApplicationId,
                GrantType=GrantTypeEnum.refresh_token,
                RefreshToken = _cspSettings.CSPMfaRefreshToken,
                ResourceUrl = _cspSettings.ResourceUrl,
                ApplicationSecret=_cspSettings.ApplicationSecret,
                AuthenticationAuthorityEndpoint=_cspSettings.AuthenticationAuthorityEndpoint,
                Domain=_cspSettings.Domain,
                RedirectUrl=_cspSettings.RedirectUrl
            };
            // Exchanges the stored refresh token for an access token before the credentials are
            // created, so a failed exchange stops construction of the provider.
            var cspAccessToken = CspMFAHelper.GetAccesTokenfromRefreshToken(mfaRequest);
            // The ExpiresIn value of the token response is converted by the GetExpiry extension,
            // and the result is passed to AuthenticationToken as the token's expiry time.
            var createdTime = cspAccessToken.ExpiresIn.GetExpiry();
            IPartnerCredentials refreshtokencreditials = PartnerCredentials.Instance.GenerateByUserCredentials(
            mfaRequest.AuthenticationApplicationId,
            new AuthenticationToken(
              cspAccessToken.AccessToken, createdTime),
            async (token) =>
            {
                // Each refresh performs the same exchange with the captured request and recomputes
                // the expiry the same way as the initial token.
                var newToken = CspMFAHelper.GetAccesTokenfromRefreshToken(mfaRequest);
                var newtokenCreatedTime = newToken.ExpiresIn.GetExpiry();

                return await Task.Factory.StartNew(() => new AuthenticationToken(newToken.AccessToken, newtokenCreatedTime));
            });

            return PartnerService.Instance.CreatePartnerOperations(refreshtokencreditials);
        }

        /// <summary>
        /// Opens a billing repository only for the settings read and disposes it once the settings
        /// object has been built.
        /// </summary>
        public static CspSettings GetCspSettings(ISelbeLixBillingRepositoryFactory factory)
        {
            using (var repo = factory.Create())
            {
                return GetCspSettings(repo);
            }
        }
        /// <summary>
        /// ToList runs the settings query immediately, while the repository is still open, and
        /// hands a materialized list to the settings reader behind CspSettings.
        /// </summary>
        public static CspSettings GetCspSettings(ISelbeLixBillingRepository repo)
        {
            return new CspSettings(new SelbeLix.Billing.WAP.Settings.SettingsReader
                (repo.GetAppSettings().ToList()));
        }

        /// <summary>
        /// Acquires a user token with the configured user name and password for the configured
        /// resource and application id.
        /// </summary>
        private AuthenticationResult LoginUserToAad()
        {
            var uri = new UriBuilder(_cspSettings.AuthenticationAuthorityEndpoint);
            // Setting Path on UriBuilder replaces any path already on the configured endpoint,
            // keeping its scheme and host, so the authority becomes the endpoint host followed by
            // the domain.
            uri.Path = _cspSettings.Domain;
            var credentials = new UserPasswordCredential(_cspSettings.UserName,_cspSettings.Password);
            var authenticationContext = new AuthenticationContext(uri.Uri.AbsoluteUri);
           // Blocks on the ADAL task with .Result. The calling thread waits for the round trip,
           // and failures arrive wrapped in an AggregateException.
           return  authenticationContext.AcquireTokenAsync(_cspSettings.ResourceUrl,_cspSettings.AuthenticationApplicationId,credentials).Result;
        }
        #region Interface Methods

        /// <summary>
        /// Reads one customer by tenant id from Partner Center and maps it to the profile output
        /// shape. No local repository is touched.
        /// </summary>
        public async Task<CspCustomerProfileOut> GetCustomer(string customerTenantId)
        {
            var partnerCenterCustomer = await _partnerOperations.Customers.ById(customerTenantId).GetAsync();
            var cspCustomer = ManagedApiModelHelper.GetCspCustomerProfileOutFromCustomer(partnerCenterCustomer);
            return cspCustomer;
        }

        /// <summary>
        /// Fetches the customer collection in one call and maps it. ConfigureAwait(false) lets the
        /// continuation run without returning to the caller's synchronization context.
        /// </summary>
        public async Task<List<CspCustomerProfileOut>> GetCustomers()
        {
            var customers = await _partnerOperations.Customers.GetAsync().ConfigureAwait(false);
            var cspCustomers = ManagedApiModelHelper.GetCspCustomerProfilesOutFromCustomers(customers);

            return cspCustomers;
        }

        /// <summary>
        /// The repository methods from here down to GetCustomersForSubscription are thin
        /// passthroughs: each opens a CSP repository, returns its query result and disposes it,
        /// without saving anything.
        /// </summary>
        public List<CspCustomerProfileOut> GetCspCustomerProfilesOfUser(string wapUserId)
        {
            using (var repo = _cspRepoFactory.Create())
            {
                return repo.GetCspCustomerProfilesOfUser(wapUserId);
            }
        }

        public CspCustomerProfileOut GetCspCustomerProfileForSubscription(string wapUserId, string subscriptionId)
        {
            using (var repo = _cspRepoFactory.Create())
            {
                return repo.GetCspCustomerProfileForSubscription(wapUserId, subscriptionId);
            }
        }

        public async Task<List<CspCustomerProfileOut>> GetCustomerProfiles()
        {
            using (var repo = _cspRepoFactory.Create())
            {
                // The await sits inside the using block, so the repository is disposed only after
                // the query has finished.
                var cspCustomerProfileList = await repo.GetCustomerProfiles();
                return cspCustomerProfileList;
            }
        }

        public List<CspCustomerProfileOut> GetCustomersForSubscription(string subscriptionId)
        {
            using (var repo = _cspRepoFactory.Create())
            {
                return repo.GetCustomersForsubscription(subscriptionId);
            }
        }

        /// <summary>
        /// Combines the local customer profiles for a subscription with license usage and
        /// deployment insights. With no profiles it returns an empty result object. A debug build
        /// fills both insight lists with dummy data based on the first profile only. Otherwise both
        /// insight kinds are queried for each profile's tenant and appended in profile order.
        /// </summary>
        public CspCustomerProfileAndInsightsOut GetCspCustomersForSubscriptionWithInsighsts(string subscriptionId)
        {
            var cspCustomerProfileOutList = GetCustomersForSubscription(subscriptionId);

            var cspCustomerProfileAndInsight = new CspCustomerProfileAndInsightsOut();
            // Null and empty lists both return the newly built result with empty insight lists, so
            // callers get an object rather than null.
            if (cspCustomerProfileOutList.IsNullOrEmpty())
            {
                return cspCustomerProfileAndInsight;
            }

            cspCustomerProfileAndInsight.CustomerProfileOutList.AddRange(cspCustomerProfileOutList);

            // Chosen by build configuration at run time, so debug builds never call the analytics
            // endpoints here.
            if (BillingBuildConfigurationHelper.IsDebug())
            {
                // FirstOrDefault cannot be null here because the empty case has already returned.
                var tid = cspCustomerProfileOutList.FirstOrDefault().TenantId;
                var name = cspCustomerProfileOutList.FirstOrDefault().FirstName;

                List<CspCustomerLicensesUsageInsightsOut> cspCustomerLicensesUsageInsightsOutList = ManagedApiModelHelper.GetDummyCustomerLicensesUsageInsightsOut(tid, name);
                List<CspCustomerLicensesDeploymentsInsightsOut> cspCustomerLicensesDeploymentsInsightsOutList = ManagedApiModelHelper.GetDummyCustomerLicensesDeploymentsInsightsOut(tid, name);

                cspCustomerProfileAndInsight.CustomerLicenseUsageInsightList.AddRange(cspCustomerLicensesUsageInsightsOutList);
                cspCustomerProfileAndInsight.CustomerLicenseDeploymentsInsightList.AddRange(cspCustomerLicensesDeploymentsInsightsOutList);
            }
            else
            {
                foreach (var customerProfileOut in cspCustomerProfileOutList)
                {

                    // Both requests start before either result is read, so a tenant's usage and
                    // deployment calls can overlap. Tenants themselves are processed one after
                    // another.
                    Task<List<CspCustomerLicensesUsageInsightsOut>> cspCustomerLicensesUsageInsights = GetCustomerLicensesUsageInsights(customerProfileOut.TenantId);
                    Task<List<CspCustomerLicensesDeploymentsInsightsOut>> cspCustomerLicensesDeploymentsInsights = GetCustomerLicensesDeploymentsInsights(customerProfileOut.TenantId);

                    // .Result blocks the calling thread until the task finishes, and any failure
                    // arrives wrapped in an AggregateException rather than as the SelbeLixOpError
                    // thrown inside the task.
                    var cspCustomerLicensesUsageInsightsList = cspCustomerLicensesUsageInsights.Result;
                    var cspCustomerLicensesDeploymentsInsightsList = cspCustomerLicensesDeploymentsInsights.Result;

                    // Results from all tenants are flattened into one list per kind, so a consumer
                    // cannot tell from position alone which tenant an entry came from.
                    cspCustomerProfileAndInsight.CustomerLicenseUsageInsightList.AddRange(cspCustomerLicensesUsageInsightsList);
                    cspCustomerProfileAndInsight.CustomerLicenseDeploymentsInsightList.AddRange(cspCustomerLicensesDeploymentsInsightsList);

                }
            }
            return cspCustomerProfileAndInsight;
        }

        /// <summary>
        /// Same remote read as GetCustomer, but mapped to the CspCustomerIn input shape instead of
        /// the profile output shape.
        /// </summary>
        public async Task<CspCustomerIn> GetExistingCustomer(string existingCustomerId)
        {
            var partnerCenterCustomer = await _partnerOperations.Customers.ById(existingCustomerId).GetAsync();
            var cspCustomerIn = ManagedApiModelHelper.GetCspCustomerInFromCustomer(partnerCenterCustomer);
            return cspCustomerIn;
        }

        /// <summary>
        /// Lists the customer's users from Partner Center and maps only the Items of the returned
        /// collection. Each mapped user is tagged with the caller's subscription id and the tenant
        /// id.
        /// </summary>
        public async Task<List<CspCustomerUserOut>> GetCustomerUsers(string subscriptionId, string customerTenantId)
        {
            var partnerCenterUsers = await _partnerOperations.Customers.ById(customerTenantId).Users.GetAsync();
            var cspCustomerUsers = new List<CspCustomerUserOut>();

            foreach (var partnerCenterUser in partnerCenterUsers.Items)
            {
                var cspCustomerUser = ManagedApiModelHelper.GetCspCustomerUserOut(subscriptionId, customerTenantId, partnerCenterUser);
                cspCustomerUsers.Add(cspCustomerUser);
            }
            return cspCustomerUsers;
        }

        /// <summary>
        /// Creates a Partner Center user for a customer and records it in the events log. The user
        /// principal name is alias@domain, with the domain read from the local repository; usage
        /// location is the configured market; the password profile forces a change of the supplied
        /// password.
        /// </summary>
        public CspCustomerUserOut CreateCustomerUser(CspCustomerUserIn customerUser)
        {
            string domain = string.Empty;

            using (var repo = _cspRepoFactory.Create())
            {
                // Both the domain and the profile data are looked up by CustomerProfileId, which
                // is also used as the customer id in the Partner Center call below.
                domain = repo.GetCustomerDomain(customerUser.CustomerProfileId);

                var customerProfileData = repo.GetCustomerProfileDataForCustomer(customerUser.CustomerProfileId);

                var partnerCenterCustomerUser = new CustomerUser
                {
                    PasswordProfile = GetNewPasswordProfile(customerUser.Password),
                    DisplayName = customerUser.DisplayName,
                    FirstName = customerUser.FirstName,
                    LastName = customerUser.LastName,
                    UsageLocation = _cspSettings.Market,
                    UserPrincipalName = GetUserPrincipalName(customerUser.EmailAlias, domain),
                };

                CustomerUser partnerCpnterCustomerUserResult = null;
                try
                {
                    // The event's subscription id and customer id come from the stored profile
                    // data, not from the input object.
                    repo.UpdateEventsLog(customerProfileData.SubscriptionId,
                                        customerProfileData.CustomerId,
                                        "Creating new Customer User: " + customerUser.DisplayName, false, "System");
                    // Saving before the remote call keeps the start event even when the creation
                    // then fails.
                    repo.SaveChanges();
                    partnerCpnterCustomerUserResult = _partnerOperations.Customers.ById(customerUser.CustomerProfileId).Users.Create(partnerCenterCustomerUser);
                }
                catch (Exception ex)
                {
                    // Only the message is kept for the log, the error event and the thrown error.
                    var error = ex.Message;
                    Log.WriteError("SelbeLix.WAP.Billing.Core", "Error creating CSP User:\n {0}", error);
                    repo.UpdateEventsLog(customerProfileData.SubscriptionId,
                                        customerProfileData.CustomerId,
                                        "Error creating new Customer User: " + customerUser.DisplayName + ". \n Error: " + error, true, "System");
                    repo.SaveChanges();
                    // Only the exception message is kept. The original exception and its stack
                    // trace are not attached to the SelbeLixOpError.
                    throw new SelbeLixOpError(error);
                }

                // Maps the created user. This mapping takes its subscription id from the input,
                // while the events log uses the subscription id stored in the profile data.
                var cspCustomerUser = ManagedApiModelHelper.GetCspCustomerUserOut(customerUser.SubscriptionId, customerUser.CustomerProfileId, partnerCpnterCustomerUserResult);
                repo.UpdateEventsLog(customerProfileData.SubscriptionId,
                                        customerProfileData.CustomerId,
                                        "Successfully created new Customer User: " + customerUser.DisplayName, false, "System");
                repo.SaveChanges();
                return cspCustomerUser;
            }
        }

        /// <summary>
        /// Patches an existing user in the same way CreateCustomerUser creates one. The customer is
        /// addressed by CustomerProfileId and the user by CustomerTenantId. The patch body is the
        /// full CustomerUser built below, including a new password profile that forces a password
        /// change.
        /// </summary>
        public CspCustomerUserOut UpdateCustomerUser(CspCustomerUserIn customerUser)
        {
            string domain = string.Empty;

            using (var repo = _cspRepoFactory.Create())
            {
                domain = repo.GetCustomerDomain(customerUser.CustomerProfileId);

                var customerProfileData = repo.GetCustomerProfileDataForCustomer(customerUser.CustomerProfileId);

                var partnerCenterCustomerUser = new CustomerUser
                {
                    PasswordProfile = GetNewPasswordProfile(customerUser.Password),
                    DisplayName = customerUser.DisplayName,
                    FirstName = customerUser.FirstName,
                    LastName = customerUser.LastName,
                    UsageLocation = _cspSettings.Market,
                    UserPrincipalName = GetUserPrincipalName(customerUser.EmailAlias, domain),
                };

                CustomerUser partnerCpnterCustomerUserResult = null;
                try
                {
                    repo.UpdateEventsLog(customerProfileData.SubscriptionId,
                                        customerProfileData.CustomerId,
                                        "Updating existing Customer User: " + customerUser.DisplayName, false, "System");

                    repo.SaveChanges();
                    // Synchronous patch inside the using block, so the repository stays open while
                    // Partner Center responds.
                    partnerCpnterCustomerUserResult = _partnerOperations.Customers.ById(customerUser.CustomerProfileId).Users.ById(customerUser.CustomerTenantId).Patch(partnerCenterCustomerUser);
                }
                catch (Exception ex)
                {
                    var error = ex.Message;
                    Log.WriteError("SelbeLix.WAP.Billing.Core", "Error creating CSP User:\n {0}", error);
                    repo.UpdateEventsLog(customerProfileData.SubscriptionId,
                                        customerProfileData.CustomerId,
                                        "Error creating new Customer User: " + customerUser.DisplayName + ". \n Error: " + error, true, "System");

                    repo.SaveChanges();
                    throw new SelbeLixOpError(error);
                }

                var cspCustomerUser = ManagedApiModelHelper.GetCspCustomerUserOut(customerUser.SubscriptionId, customerUser.CustomerProfileId, partnerCpnterCustomerUserResult);
                repo.UpdateEventsLog(customerProfileData.SubscriptionId,
                                        customerProfileData.CustomerId,
                                        "Successfully created new Customer User: " + customerUser.DisplayName, false, "System");

                repo.SaveChanges();
                return cspCustomerUser;
            }

        }

        /// <summary>
        /// ForceChangePassword is set on every profile built here, so the user must replace the
        /// supplied password at next sign-in.
        /// </summary>
        private PasswordProfile GetNewPasswordProfile(string password)
        {
            return new PasswordProfile
            {
                ForceChangePassword = true,
                Password = password
            };
        }

        private string GetUserPrincipalName(string emailAlias, string domain)
        {
            return string.Format("{0}@{1}", emailAlias, domain);
        }

        /// <summary>
        /// Inverts the existence check: a domain prefix that already exists in Partner Center is
        /// reported as not available, and one that does not exist as available.
        /// </summary>
        public async Task<bool> IsDomainAvailable(string domainPrefix)
        {
            
           bool status= await _partnerOperations.Domains.ByDomain(domainPrefix).ExistsAsync();
            return !status;
        }

        /// <summary>
        /// Read-only repository checks; neither this method nor the next saves anything.
        /// </summary>
        public bool HasCustomerProfile(string subscriptionId, string userId)
        {
            using (var repo = _cspRepoFactory.Create())
            {
                return repo.HasCustomerProfile(subscriptionId, userId);
            }
        }

        public bool IsUserAllowedToDeleteCustomerProfile(string subscriptionId, string userId)
        {
            using (var repo = _cspRepoFactory.Create())
            {
                return repo.IsUserAllowedToDeleteCustomerProfile(subscriptionId, userId);
            }
        }

        /// <summary>
        /// Creates a new Partner Center customer and records it locally. The domain is the
        /// requested prefix joined to the repository's default suffix. A start event is saved
        /// before the remote create, the new customer is read back with retries, and then the local
        /// profile is added with state Active and a success event is saved.
        /// </summary>
        public async Task<CspCustomerIn> CreateCustomer(CspCustomerIn cspCustomerIn)
        {
            var customer = ManagedApiModelHelper.GetCustomerFromCspCustomerIn(cspCustomerIn);
            CspCustomerIn cspCustomerInResult = null;
            var status = "Customer Created Successfully";

            using (var repo = _cspRepoFactory.Create())
            {
                var customerDomain = repo.GetDefaultCspCustomerDomainSuffix();
                // Plain concatenation with no separator: prefix "acme" and suffix ".tenant" give
                // "acme.tenant", so the stored suffix must carry its own leading dot.
                var domain = getCustomerDomain(cspCustomerIn.Domain, customerDomain);
                // The domain is written onto the mapped customer's company profile, so it is sent
                // as part of the create request.
                customer.CompanyProfile.Domain = domain;

                CspCustomerOut cspCustomerOut;
                try
                {

                    // No customer id exists yet, so the start and error events pass null for it.
                    repo.UpdateEventsLog(cspCustomerIn.SubscriptionId,
                                        null,
                                        "Creating new Customer Profile for subcription: " + cspCustomerIn.SubscriptionId, false, "System");

                    repo.SaveChanges();
                    // The create response supplies the Id that drives the read-back loop. It is
                    // also the source of both the local profile and the returned value.
                    var customerResult = await _partnerOperations.Customers.CreateAsync(customer);
                    cspCustomerOut = ManagedApiModelHelper.GetCspCustomerOutFromCustomer(customerResult);

                    Customer customerResult1 = null;

                    // Up to five read attempts, each failure followed by a three-second pause. The
                    // loop ends after the attempt made with tryCount 4 because ++tryCount then
                    // reaches 5. A read that keeps failing therefore takes about 15 seconds and
                    // then falls through to the mapping below.
                    var tryCount = 0;
                    do
                    {
                        try
                        {
                            // Retries until the newly created customer can be read back.
                            customerResult1 = _partnerOperations.Customers.ById(customerResult.Id).Get();
                            break;
                        }
                        catch (Exception ex)
                        {
                            // Exceptions classified as fatal by IsFatal leave the loop immediately
                            // and reach the outer catch; all others are swallowed and retried
                            // after the pause.
                            if (SelbeLix.WAP.Billing.Common.ExceptionExtensions.IsFatal(ex))
                            {
                                throw;
                            }

                            Thread.Sleep(3000);
                        }
                    }
                    while (customerResult1 == null && ++tryCount < 5);

                    // The returned CspCustomerIn is mapped from the create response, not from the
                    // read-back result.
                    cspCustomerInResult = ManagedApiModelHelper.GetCspCustomerInFromCustomer(customerResult);
                }
                catch (Exception ex)
                {
                    var error = ex.Message;
                    // This catch always ends by throwing, so the status stored with the profile
                    // below is the success text whenever that line runs.
                    status = error;
                    Log.WriteError("SelbeLix.WAP.Billing.Core", "Error creating CSP Customer:\n {0}", error);
                    repo.UpdateEventsLog(cspCustomerIn.SubscriptionId,
                                        null,
                                        "Error creating new Customer Profile for subcription: " + cspCustomerIn.SubscriptionId, true, "System");
                    repo.SaveChanges();
                    throw new SelbeLixOpError(error);
                }
                // The local profile is written only after the remote create has succeeded. The
                // success event uses the new customer's id from the create response.
                repo.AddCspCustomerProfile(cspCustomerOut, cspCustomerIn.SubscriptionId, cspCustomerIn.WapUserId, status, TenantSignupStateEnum.Active);
                repo.UpdateEventsLog(cspCustomerIn.SubscriptionId,
                                        cspCustomerOut.Id,
                                        "Successfully created new Customer Profile for subscripiton: " + cspCustomerIn.SubscriptionId, false, "System");
                repo.SaveChanges();
            }
            return cspCustomerInResult;
        }

        /// <summary>
        /// Registers a customer that already exists in Partner Center. It logs the request, reads
        /// the customer and refuses the request when a profile for that tenant already exists on
        /// the subscription. Otherwise it stores a profile with state Active and saves an event
        /// saying admin approval is awaited; the approve and reject methods below record that
        /// decision.
        /// </summary>
        public async Task<CspCustomerOut> AddExistingCustomer(CspCustomerIn cspCustomerIn)
        {
            var status = "Customer Created Successfully";
            CspCustomerOut cspCustomerOut = null;

            using (var repo = _cspRepoFactory.Create())
            {
                try
                {

                    repo.UpdateEventsLog(cspCustomerIn.SubscriptionId,
                                        cspCustomerIn.ExistingCustomerId,
                                        "Request to on-board existing CSP customer. User:" + cspCustomerIn.WapUserId + ": " + cspCustomerIn.SubscriptionId, false, "System");

                    repo.SaveChanges();
                    // The customer is read by ExistingCustomerId, while the duplicate check below
                    // uses TenantId from the input.
                    var customerResult = await _partnerOperations.Customers.ById(cspCustomerIn.ExistingCustomerId).GetAsync();
                    cspCustomerOut = ManagedApiModelHelper.GetCspCustomerOutForExistingCustomer(customerResult);

                    // The duplicate check runs after the remote read, inside the try. A duplicate
                    // is therefore logged as an error and rethrown wrapped again in
                    // SelbeLixOpError, with the same message.
                    if (repo.DoesCustomerProfileExistForSubscription(cspCustomerIn.TenantId, cspCustomerIn.SubscriptionId))
                    {
                        throw new SelbeLixOpError(
                            string.Format("The customer profile already exists for the subscription-{0}. Please select a different subscription to add the customer profile.", cspCustomerIn.SubscriptionId));
                    }
                }
                catch (Exception ex)
                {
                    // The duplicate error thrown above also lands here, so it gets the same log
                    // line and error event as a remote failure.
                    var error = ex.Message;
                    status = error;
                    Log.WriteError("SelbeLix.WAP.Billing.Core", "Error updating CSP Customer:\n {0}", error);
                    repo.UpdateEventsLog(cspCustomerIn.SubscriptionId,
                                        cspCustomerIn.ExistingCustomerId,
                                        "Error while processing on-boading existing CSP customer request. User: " + cspCustomerIn.WapUserId + ": " + cspCustomerIn.SubscriptionId, true, "System");

                    repo.SaveChanges();
                    throw new SelbeLixOpError(error);
                }
                // Runs only when the read and the duplicate check both passed; the stored id comes
                // from the Partner Center customer that was read.
                repo.AddCspCustomerProfile(cspCustomerOut, cspCustomerIn.SubscriptionId, cspCustomerIn.WapUserId, status, TenantSignupStateEnum.Active);
                repo.UpdateEventsLog(cspCustomerIn.SubscriptionId,
                                        cspCustomerOut.Id,
                                        "Successfully requested for on-boarding existing Customer. User:" + cspCustomerIn.WapUserId + ": " + cspCustomerIn.SubscriptionId + ". Awaiting approval from admin", false, "System");

                repo.SaveChanges();
            }
            return cspCustomerOut;
        }

        /// <summary>
        /// ToList materializes the repository result inside the using block, before the repository
        /// is disposed, and the mapper then works on that list.
        /// </summary>
        public List<CspCustomerProfileOut> GetAllCustomerProfiles()
        {
            using (var repo = _cspRepoFactory.Create())
            {
                var customerProfilesData = repo.GetAllCustomerProfiles();
                return ManagedApiModelHelper.GetCustomerProfileOutListFromCustomerProfileData(customerProfilesData.ToList());
            }
        }

        /// <summary>
        /// Mapping runs while the repository is still open, so any deferred query is enumerated
        /// before disposal.
        /// </summary>
        public List<CspCustomerInformationOut> GetAllCspCustomerSubscriptions()
        {
            using (var repo = _cspRepoFactory.Create())
            {
                return ManagedApiModelHelper.GetAllCspCustomersOut(repo.GetAllCspCustomerSubscriptions());

            }
        }

        /// <summary>
        /// Approves a pending on-board request. Profile data is read first because the event text
        /// needs its WapUserId. The approval with its status text and the event are then committed
        /// by a single save.
        /// </summary>
        public void ApproveCustomerSignupRequest(string subscriptionId, string customerTenantId)
        {
            using (var repo = _cspRepoFactory.Create())
            {
                var cpUserData = repo.GetCustomerProfileDataForCustomer(customerTenantId);
                repo.ApproveCustomerProfile(subscriptionId, customerTenantId, "Customer Updated Successfully");
                repo.UpdateEventsLog(subscriptionId,
                                        customerTenantId,
                                        "Approved request to on-board existing CSP customer. User:" + cpUserData.WapUserId + ": " + subscriptionId, false, "Admin");

                repo.SaveChanges();
            }
        }

        /// <summary>
        /// Same read, change, log and single-save sequence as approval, but it calls
        /// RejectCustomerProfile and passes no status text.
        /// </summary>
        public void RejectCustomerSignupRequest(string subscriptionId, string customerTenantId)
        {
            using (var repo = _cspRepoFactory.Create())
            {
                var cpUserData = repo.GetCustomerProfileDataForCustomer(customerTenantId);
                repo.RejectCustomerProfile(subscriptionId, customerTenantId);
                repo.UpdateEventsLog(subscriptionId,
                                        customerTenantId,
                                        "Rejected request to on-board existing CSP customer. User:" + cpUserData.WapUserId + ": " + subscriptionId, false, "Admin");

                repo.SaveChanges();
            }
        }

        /// <summary>
        /// Removes the on-board request locally only. Unlike DeleteCustomerProfile, it makes no
        /// Partner Center call.
        /// </summary>
        public void DeleteCustomerProfileRequest(string subscriptionId, string customerTenantId)
        {
            using (var repo = _cspRepoFactory.Create())
            {
                var cpUserData = repo.GetCustomerProfileDataForCustomer(customerTenantId);
                repo.DeleteCustomerProfileRequest(subscriptionId, customerTenantId);
                repo.UpdateEventsLog(subscriptionId,
                                        customerTenantId,
                                        "Deleted request to on-board existing CSP customer. User:" + cpUserData.WapUserId + ": " + subscriptionId, false, "Admin");

                repo.SaveChanges();
            }
        }

        /// <summary>
        /// Reads the licenses assigned to one customer user. A remote failure is logged and thrown
        /// again as a new error carrying only its message; the mapping of Items runs outside the
        /// try.
        /// </summary>
        public async Task<List<CspLicenseOut>> GetAssignedLicenseOfCustomerUser(string customerTenantId, string customerUserId)
        {
            ResourceCollection<Microsoft.Store.PartnerCenter.Models.Licenses.License> customerUserLicenses = null;

            try
            {
                customerUserLicenses = await _partnerOperations.Customers.ById(customerTenantId).Users.ById(customerUserId).Licenses.GetAsync();
            }
            catch (Exception ex)
            {
                var error = ex.Message;
                Log.WriteError("SelbeLix.WAP.Billing.Core", "Error getting CSP Customer Users' License details:\n {0}", error);
                throw new SelbeLixOpError(error);
            }
            var cspLicenseOut = ManagedApiModelHelper.GetCspLicenseOutFromLicense(customerUserLicenses.Items);
            return cspLicenseOut;
        }

        /// <summary>
        /// Assigns and removes licenses for one customer user. The WAP subscription id comes from
        /// the local profile, the user's usage location is filled in first if it is empty, and the
        /// SKU lists are joined into strings for the events log. The update is then sent to Partner
        /// Center. Returns true on success; failures throw rather than return false.
        /// </summary>
        public async Task<bool> CspUserLicenseUpdate(string customerId, string userId, CspLicenseIn license)
        {
            using (var repo = _cspRepoFactory.Create())
            {
                var customerProfileData = repo.GetCustomerProfileDataForCustomer(customerId);

                var subscriptionId = customerProfileData.SubscriptionId;
                var licensesToAssignString = string.Empty;
                var licensesToRemoveString = string.Empty;

                // Runs before the try, so its failures are neither recorded as error events nor
                // wrapped. Assigning licenses requires a usage location on the user, which is why
                // it is set before the update.
                await SetUsageLocationAsync(subscriptionId.ToString(), customerId, userId);
                try
                {
                    var licenseUpdate = ManagedApiModelHelper.GetLicenseUpdateFrom(license);
                    if (!licenseUpdate.LicensesToAssign.IsNullOrEmpty())
                    {
                        // Example: two SKUs to assign give "sku1,sku2". A null or empty list
                        // leaves the string empty, so the log shows nothing after its label.
                        licensesToAssignString = string.Join(",",
                            licenseUpdate.LicensesToAssign.Select(n => n.SkuId.ToString()).ToArray());
                    }
                    if (!licenseUpdate.LicensesToRemove.IsNullOrEmpty())
                    {
                        // Removals are logged by calling ToString on each entry, not through a
                        // SkuId property as the assignments are.
                        licensesToRemoveString = string.Join(",",
                            licenseUpdate.LicensesToRemove.Select(n => n.ToString()).ToArray());
                    }

                    repo.UpdateEventsLog(subscriptionId, 
                                        customerId,
                                        "Updating license for user. User:" + userId + ": " + subscriptionId + ". Updating licenses SkuId(s):"
                                        + licensesToAssignString + ".Removing licenses Id(s):" + licensesToRemoveString, false, "User");
                    repo.SaveChanges();

                    // Synchronous Create inside an async method, so the thread blocks until
                    // Partner Center replies.
                    _partnerOperations.Customers.ById(customerId).Users.ById(userId).LicenseUpdates.Create(licenseUpdate);
                }
                catch (Exception ex)
                {
                    var error = ex.Message;
                    Log.WriteError("SelbeLix.WAP.Billing.Core", "Error updating license of CSP Customer User. Details:\n {0}", error);
                    repo.UpdateEventsLog(subscriptionId,
                                        customerId,
                                        "Error while updating license for user. User:" + userId + ": " + subscriptionId + ". Error: " + error
                                        + ". \nUpdating licenses SkuId(s):" + licensesToAssignString + ". Removing licenses Id(s):" + licensesToRemoveString, true, "System");
                    repo.SaveChanges();
                    throw new SelbeLixOpError(error);
                }

                // The success event repeats both SKU strings, so the log records what was
                // requested even though the call's response is not read.
                repo.UpdateEventsLog(subscriptionId,
                                        customerId,
                                        "Successfully updated license for user. User:" + userId + ": " + subscriptionId +
                                        ".\nUpdated licenses SkuId(s):" + licensesToAssignString + ". Removed licenses Id(s):" + licensesToRemoveString, false, "System");
                repo.SaveChanges();

                return true;
            }


        }

        /// <summary>
        /// Finds the user in the customer's user list and, when its usage location is empty,
        /// patches it to the configured market. A user who already has a location is left
        /// unchanged.
        /// </summary>
        private async Task SetUsageLocationAsync(string subscriptionId, string customerId, string userId)
        {
            var customerUsers = await _partnerOperations.Customers.ById(customerId).Users.GetAsync();
            // Matches with ==, an ordinal, case-sensitive string comparison on the user id.
            var customerUser = customerUsers.Items.ToList().FirstOrDefault(m => m.Id == userId);

            if (customerUser.UsageLocation.IsNullOrEmpty())
            {
                customerUser.UsageLocation = _cspSettings.Market;
                // Sends the whole user object as read, with only UsageLocation changed, as a
                // synchronous patch.
                _partnerOperations.Customers.ById(customerId).Users.ById(userId).Patch(customerUser);
            }
        }

        /// <summary>
        /// Null domain or suffix each add an empty string to the result.
        /// </summary>
        private string getCustomerDomain(string domain, string customerDomainSuffix)
        {
            var customerDomain = string.Format("{0}{1}", domain, customerDomainSuffix);
            return customerDomain;
        }

        public async Task<List<Offer>> GetOffers(string isoCountryCode)
        {

            // The country code picks which regional offer catalogue is returned.
            var offers = await _partnerOperations.Offers.ByCountry(isoCountryCode).GetAsync();
            // Returns a materialized list of only the collection's Items.
            return offers.Items.ToList();

        }
        /// <summary>
        /// Source the list of avaialble offers from the services.
        /// 1. Avaialble
        /// 2. Available for naive purchase
        /// 3. Not an add-on
        /// 4. Does not have a prerequisite offer, or In this case comparable agreement has to be accepted
        /// </summary>
        /// <returns></returns>
        public async Task<List<CspOfferOut>> GetOffersOut(string subscriptionId)
        {
            // The market setting doubles as the country code for the offer catalogue.
            var countryCode = _cspSettings.Market;
            var offerList = await GetOffers(countryCode);
            // The null check on PrerequisiteOffers lets both a null list and an empty list pass.
            // An add-on, or a base offer with even one prerequisite, is dropped even when it is
            // purchasable.
            var offerResult = offerList?.Where(
                offer => offer.IsAddOn == false && (offer.PrerequisiteOffers == null || !offer.PrerequisiteOffers.Any())
                                          && offer.IsAvailableForPurchase);
            var cspOfferOutList = new List<CspOfferOut>();

            // Covers both a null filter result and one with no matches, returning an empty list in
            // each case.
            if (offerResult.IsNullOrEmpty())
            {
                return cspOfferOutList;
            }

            foreach (var offer in offerResult)
            {
                // The full unfiltered offer list and this provider are passed to the mapper with
                // each kept offer. Offers are mapped one at a time, each mapping awaited before
                // the next.
                var cspOfferOut = await ManagedApiModelHelper.MapToCspOfferOut(_cspSettings,
                                                                                    offer,
                                                                                                    this,
                                                                                                    offerList);
                cspOfferOutList.Add(cspOfferOut);
            }

            return cspOfferOutList;
        }


        /// <summary>
        /// Reads the offer list stored in the local repository instead of calling Partner Center.
        /// </summary>
        public List<CspOfferOut> GetOffersOutFromDb()
        {
            using (var repo = _cspRepoFactory.Create())
            {
                return repo.GetOffersOut();
            }

        }

        /// <summary>
        /// Looks up a single offer by id in the local repository; no remote call is made.
        /// </summary>
        public CspOfferOut GetCspOfferById(string offerId)
        {
            using (var repo = _cspRepoFactory.Create())
            {
                return repo.GetCspOfferById(offerId);
            }
        }

        /// <summary>
        /// Source the offer from the web service (partner center api), based on the passed-in offer id,
        /// provided it is available for purchase.
        /// </summary>
        /// <returns></returns>
        public async Task<CspOfferOut> GetOfferById(string offerId)
        {
            // Downloads the full country catalogue and searches it by exact id; the same list is
            // then passed to the mapper.
            var countryCode = _cspSettings.Market;
            var offerList = await GetOffers(countryCode);
            var offerResult = offerList?.FirstOrDefault(i => i.Id == offerId);
            // A missing id and an offer that is not available for purchase both return null, so
            // callers cannot tell the two cases apart.
            if (offerResult == null)
            {
                return null;
            }
            if (!offerResult.IsAvailableForPurchase)
            {
                return null;
            }

            var cspOffersOut = await ManagedApiModelHelper.MapToCspOfferOut(_cspSettings,
                                                                                offerResult,
                                                                                    this,
                                                                                    offerList);

            return cspOffersOut;
        }

        /// <summary>
        /// Makes two remote calls: one for the full catalogue, which is passed to the mapper, and
        /// one for the add-ons of the given offer, each of which is mapped. Unlike GetOffersOut,
        /// add-ons are not filtered by purchase availability.
        /// </summary>
        public async Task<List<CspOfferOut>> GetAddOnOffersByOfferId(string offerId)
        {
            var countryCode = _cspSettings.Market;
            var offerList = await GetOffers(countryCode);

            var offerResult = await _partnerOperations.Offers.ByCountry(countryCode).ById(offerId).AddOns.GetAsync();
            var cspAddOnOfferOutList = new List<CspOfferOut>();
            foreach (var offer in offerResult.Items)
            {
                var cspAddOnOfferOut = await ManagedApiModelHelper.MapToCspOfferOut(_cspSettings,
                                                                                     offer,
                                                                                     this,
                                                                                     offerList);

                cspAddOnOfferOutList.Add(cspAddOnOfferOut);
            }

            return cspAddOnOfferOutList;
        }

        /// <summary>
        /// Returns only the customer's top-level subscriptions: entries with a
        /// ParentSubscriptionId, which are add-ons, are skipped. Each kept subscription takes its
        /// minimum and maximum quantity from the locally stored base offer when one exists;
        /// otherwise the mapped values stay as they are.
        /// </summary>
        public List<CspSubscriptionOut> GetCustomerSubscriptions(string customerTenantId, string wapSubscriptionId = null)
        {
            using (var repo = _cspRepoFactory.Create())
            {
                // Synchronous remote read made inside the using block, so the repository stays
                // open during the call.
                var partnerCenterSubscriptions = _partnerOperations.Customers.ById(customerTenantId).Subscriptions.Get();
                var cspSubscriptionOutList = new List<CspSubscriptionOut>();

                foreach (
                    var partnerSubscription in
                        partnerCenterSubscriptions.Items.Where(p => p.ParentSubscriptionId.IsNullOrEmpty()).ToList())
                {
                    var cspSubscriptionOut = ManagedApiModelHelper.GetCspSubscription(partnerSubscription, wapSubscriptionId);
                    // One repository lookup per subscription, keyed by the mapped offer id.
                    var cspOfferData = repo.GetBaseOfferById(cspSubscriptionOut.OfferId);
                    if (cspOfferData != null)
                    {
                        cspSubscriptionOut.MaxQuantity = cspOfferData.MaximumQuantity;
                        cspSubscriptionOut.MinQuantity = cspOfferData.MinimumQuantity;
                    }
                    cspSubscriptionOutList.Add(cspSubscriptionOut);

                }

                return cspSubscriptionOutList;
            }
        }

        /// <summary>
        /// Patches only the status to Suspended, maps the response and copies the new status into
        /// the local subscription record. The method is declared async with no await, so it runs
        /// synchronously and any exception is captured in the returned task.
        /// </summary>
        public async Task<CspSubscriptionOut> SuspendOfferSubscription(string customerTenantId, string offerSubscriptionId)
        {
            var subscription = new Subscription
            {
                Status = SubscriptionStatus.Suspended
            };
            var cspSubscriptionOut = ManagedApiModelHelper.GetCspSubscription(
            _partnerOperations.Customers.ById(customerTenantId)
                              .Subscriptions.ById(offerSubscriptionId)
                              .Patch(subscription)
                              , null);

            using (var repo = _cspRepoFactory.Create())
            {
                // The local status is updated only after the remote patch has returned, so a
                // failed patch leaves the local record unchanged.
                repo.UpdateCspCustomerSubscriptionStatus(customerTenantId, cspSubscriptionOut);
                repo.SaveChanges();
                return cspSubscriptionOut;
            }
        }

        /// <summary>
        /// Same as SuspendOfferSubscription, but sets the status to Active.
        /// </summary>
        public async Task<CspSubscriptionOut> ReactivateOfferSubscription(string customerTenantId, string offerSubscriptionId)
        {
            var subscription = new Subscription
            {
                Status = SubscriptionStatus.Active
            };
            var cspSubscriptionOut = ManagedApiModelHelper.GetCspSubscription(
            _partnerOperations.Customers.ById(customerTenantId)
                              .Subscriptions.ById(offerSubscriptionId)
                              .Patch(subscription)
                              , null);

            using (var repo = _cspRepoFactory.Create())
            {
                repo.UpdateCspCustomerSubscriptionStatus(customerTenantId, cspSubscriptionOut);
                repo.SaveChanges();
                return cspSubscriptionOut;
            }


        }
        /// <summary>
        /// Source the list of add-ons, as applicable, for a purchased subscription
        /// When isPurchased is passed as true, only the list of purchased add-ons are sourced
        /// Whent isPurchased is passed as false, the list of add-ons available and not yet purchased are sourced.
        /// </summary>
        /// <param name="subscriptionIn"></param>
        /// <param name="isPurchased"></param>
        /// <param name="subscriptionId"></param>
        /// <returns></returns>
        public async Task<CspSubscriptionOut> GetSubscriptionAddOns(string subscriptionId, CspSubscriptionIn subscriptionIn, bool isPurchased)
        {
            // Reads the subscription synchronously, patches it back as read, and uses the patch
            // response as the subscription for mapping.
            var subscriptionOperations = _partnerOperations.Customers.ById(subscriptionIn.CustomerTenantId).Subscriptions.ById(subscriptionIn.Id);
            var partnerSubscription = subscriptionOperations.Get();
            var partnerUpgradableSubscription = await subscriptionOperations.PatchAsync(partnerSubscription);

            if (isPurchased)
            {
                return await GetSubscriptionPurchasedAddOns(subscriptionId, partnerUpgradableSubscription, subscriptionOperations);
            }
            else
            {
                return await GetSubscriptionAvailableAddOns(subscriptionId, partnerUpgradableSubscription, subscriptionOperations);
            }
        }

        /// <summary>
        /// Reads all of the customer's subscriptions and keeps those whose OrderId matches the
        /// given order id, compared with the EqualsIgnoreCaseInvarientCulture extension. Add-ons
        /// are kept too, unlike in GetCustomerSubscriptions.
        /// </summary>
        public List<CspSubscriptionOut> GetCustomerSubscriptionsByOrder(string customerTenantId, string orderId)
        {
            var partnerCenterSubscriptions = _partnerOperations.Customers.ById(customerTenantId).Subscriptions.Get();
            
            var results = partnerCenterSubscriptions.Items.Where(
                                s => s.OrderId.EqualsIgnoreCaseInvarientCulture(orderId)).ToList();
            List<CspSubscriptionOut> cspSubscriptionOutList = new List<CspSubscriptionOut>();
            foreach (var partnerSubscription in results)
            {
                cspSubscriptionOutList.Add(ManagedApiModelHelper.GetCspSubscription(partnerSubscription, null));
            }

            return cspSubscriptionOutList;
        }

        /// <summary>
        /// Maps the parent subscription, then appends each add-on subscription returned for it,
        /// each tagged with the WAP subscription id.
        /// </summary>
        private async Task<CspSubscriptionOut> GetSubscriptionPurchasedAddOns(string wapSubscriptionId, Subscription subscription, ISubscription subscriptionOperations)
        {
            var cspSubscriptionOut = ManagedApiModelHelper.GetCspSubscription(subscription, wapSubscriptionId);

            var addOnSubscriptions = await subscriptionOperations.AddOns.GetAsync();

            foreach (var addOnSubscription in addOnSubscriptions.Items)
            {
                var cspAddOnSubscriptionOut = ManagedApiModelHelper.GetCspAddonSubscription(wapSubscriptionId,
                                                            addOnSubscription);

                cspSubscriptionOut.AddOnSubscriptions.Add(cspAddOnSubscriptionOut);
            }

            return cspSubscriptionOut;
        }

        /// <summary>
        /// Three remote reads: the subscription's purchased add-ons, the full offer catalogue and
        /// the add-on offers of the subscription's offer. An add-on offer is listed as available
        /// only when no purchased add-on has the same offer id.
        /// </summary>
        private async Task<CspSubscriptionOut> GetSubscriptionAvailableAddOns(string wapSubscriptionId,
                                                                            Subscription partnerUpgradableSubscription,
                                                                            ISubscription subscriptionOperations)
        {
            var cspSubscriptionOut = ManagedApiModelHelper.GetCspSubscription(partnerUpgradableSubscription, wapSubscriptionId);
            var addOnSubscriptions = await subscriptionOperations.AddOns.GetAsync();

            var countryCode = _cspSettings.Market;
            var offerList = await GetOffers(countryCode);

            var offerResult = await _partnerOperations.Offers.ByCountry(countryCode).ById(partnerUpgradableSubscription.OfferId).AddOns.GetAsync();

            foreach (var offer in offerResult.Items)
            {
                // Skip the offer that is an already purchased add-on.
                var notPurchased = true;

                // Example: add-on offers A, B and C with a purchased add-on of offer B leave A and
                // C listed as available.
                foreach (var addon in addOnSubscriptions.Items)
                {
                    if (offer.Id == addon.OfferId)
                    {
                        notPurchased = false;
                        break;
                    }
                }

                if (notPurchased)
                {
                    var cspAvailableOfferOut = await ManagedApiModelHelper.MapToCspOfferOut(_cspSettings,
                                                                                     offer,
                                                                                     this,
                                                                                     offerList);

                    cspSubscriptionOut.AvailableAddOnOffers.Add(cspAvailableOfferOut);
                }
            }

            return cspSubscriptionOut;
        }

        /// <summary>
        /// Maps the subscription and adds each eligible upgrade, mapped through MapToCspUpgradeOut;
        /// upgrades that are not eligible are skipped.
        /// </summary>
        private async Task<CspSubscriptionOut> GetUpgrades(Subscription subscription, ISubscription subscriptionOperations)
        {
            var cspSubscriptionOut = ManagedApiModelHelper.GetCspSubscription(subscription, null);
            var upgrades = await subscriptionOperations.Upgrades.GetAsync();
            foreach (var upgrade in upgrades.Items)
            {
                if (upgrade.IsEligible)
                {
                    var cspUpgradeOut = await ManagedApiModelHelper.MapToCspUpgradeOut(_cspSettings,
                                                                                        upgrade,
                                                                                        this);
                    cspSubscriptionOut.Upgrades.Add(cspUpgradeOut);
                }
            }

            return cspSubscriptionOut;
        }

        /// <summary>
        /// Places a new order for the customer. It builds the order and a readable line-item
        /// summary and saves a start event before creating the order remotely. It then reads back
        /// the subscriptions carrying the new order id and writes them to the license log before
        /// the success event.
        /// </summary>
        public async Task<CspOrderOut> CreateSubscription(CspOrderIn cspOrderIn)
        {
            using (var repo = _cspRepoFactory.Create())
            {
                var partnerCenterCspOrder = ManagedApiModelHelper.GetOrderFromCspOrderIn(cspOrderIn);

                var customerTenantId = cspOrderIn.ReferenceCustomerId;
                var orderLineItemsList = cspOrderIn.LineItems.ToList();
                var orderLineItemsString = string.Empty;
                // Each line adds "OfferName: x, OfferId: y, Quantity: n;" to the summary, with
                // nothing between lines beyond the semicolon.
                foreach (var line in orderLineItemsList)
                {
                    orderLineItemsString += string.Format(string.Format("OfferName: {0}, OfferId: {1}, Quantity: {2};", line.FriendlyName, line.OfferId, line.Quantity));
                }
                // The WAP subscription id for the events log comes from the profile stored locally
                // for this tenant.
                var customerProfileData = repo.GetCustomerProfileDataForCustomer(customerTenantId);
                var subscriptionId = customerProfileData.SubscriptionId;
                CspOrderOut cspOrderOut = null;

                try
                {
                    repo.UpdateEventsLog(subscriptionId,
                                        customerTenantId,
                                        "Creating CSP subscription for user. User:" + cspOrderIn.WapUserId + ": " + subscriptionId + ". Order details:" + orderLineItemsString + ".",
                                        false,
                                        "User");

                    repo.SaveChanges();
                    // Only this remote call and its mapping are inside the try; failures in the
                    // later read-back and license-log steps are not turned into error events.
                    var partnerCenterOrderResult = await _partnerOperations.Customers.ById(customerTenantId).Orders.CreateAsync(partnerCenterCspOrder);
                    cspOrderOut = ManagedApiModelHelper.GetCspOrderOutFromOrder(partnerCenterOrderResult);
                }
                catch (Exception ex)
                {
                    var error = ex.Message;
                    Log.WriteError("SelbeLix.WAP.Billing.Core", "Error updating license of CSP Customer User. Details:\n {0}", error);

                    repo.UpdateEventsLog(subscriptionId,
                                        customerTenantId,
                                        "Error creating csp subscription for user. User:" + cspOrderIn.WapUserId + ": " + subscriptionId + ". Error: " +
                                        error + ". Order Details:" + orderLineItemsString + ".",
                                        true,
                                        "System");
                    repo.SaveChanges();
                    throw new SelbeLixOpError(error);
                }

                // A second profile read supplies the subscription id for the license log, while
                // the events log keeps using the first read.
                var customerProfileDataOut = repo.GetCustomerProfileDataForCustomer(cspOrderIn.ReferenceCustomerId);
                // Subscriptions are matched to the order by OrderId in a second, synchronous
                // remote read made after the order completes.
                var resultCspSubscriptions = GetCustomerSubscriptionsByOrder(customerTenantId, cspOrderOut.Id);
                repo.AddOrUpdateCustomerSubscriptionsInLicenseLog(resultCspSubscriptions, customerProfileDataOut.SubscriptionId, customerTenantId, cspOrderIn.WapUserId);
                repo.UpdateEventsLog(subscriptionId,
                                        customerTenantId,
                                        "Successfully created CSP subscription for user. User:" + cspOrderIn.WapUserId + ": " + subscriptionId + ". Order details:" + orderLineItemsString + ".",
                                        false,
                                        "System");

                repo.SaveChanges();

                return cspOrderOut;
            }
        }

        /// <summary>
        /// Changes a subscription's quantity and friendly name. It reads the current subscription,
        /// logs the old and new quantity, patches the subscription, records the result in the
        /// license log and logs success. When the Csp setting
        /// UpdateCspAddonQuantityOnLicenseIncrease parses as true, each purchased add-on's quantity
        /// is then shifted by the same difference.
        /// </summary>
        public async Task<CspSubscriptionOut> UpdateCspSubscription(CspSubscriptionIn subscriptionIn)
        {
            using (var repo = _cspRepoFactory.Create())
            {


                CspSubscriptionOut cspSubscriptionOut = null;
                var customerTenantId = subscriptionIn.CustomerTenantId;
                // Stays 0 if the read fails, so the error event then reports the change as
                // starting from 0.
                var existingQuantity = 0;
                // Failure while reading or patching the subscription is logged and saved, then
                // rethrown as SelbeLixOpError.
                try
                {
                    var subscriptionOperations = _partnerOperations.Customers.ById(customerTenantId).Subscriptions.ById(subscriptionIn.Id);
                    var existingSubscription = await subscriptionOperations.GetAsync();
                    existingQuantity = existingSubscription.Quantity;

                    repo.UpdateEventsLog(subscriptionIn.WapSubscriptionId,
                                        customerTenantId,
                                        "Updating CSP subscription for user. User:" + subscriptionIn.AdminId + ": " + subscriptionIn.WapSubscriptionId + ". \nOffer:" +
                                        subscriptionIn.FriendlyName + ". " + string.Format("\n Quantinty: From {0} to {1}", existingQuantity, subscriptionIn.Quantity),
                                        false,
                                        "User");
                    repo.SaveChanges();

                    // Only quantity and friendly name are changed on the object just read; every
                    // other field goes back as read in the patch.
                    existingSubscription.Quantity = subscriptionIn.Quantity;
                    existingSubscription.FriendlyName = subscriptionIn.FriendlyName;

                    var partnerCenterSubscriptionResult = await subscriptionOperations.PatchAsync(existingSubscription);
                    cspSubscriptionOut = ManagedApiModelHelper.GetCspSubscription(partnerCenterSubscriptionResult, null);
                }
                catch (Exception ex)
                {
                    var error = ex.Message;
                    Log.WriteError("SelbeLix.WAP.Billing.Core", "Error updating license of CSP Customer User. Details:\n {0}", error);
                    repo.UpdateEventsLog(subscriptionIn.WapSubscriptionId,
                                        customerTenantId,
                                        "Error while updating CSP subscription for user. User:" + subscriptionIn.AdminId + ": " + subscriptionIn.WapSubscriptionId + ". \nOffer:" +
                                        subscriptionIn.FriendlyName + ". " + string.Format("\n Quantinty: From {0} to {1}", existingQuantity, subscriptionIn.Quantity),
                                        true,
                                        "System");
                    repo.SaveChanges();
                    throw new SelbeLixOpError(error);
                }

                // Wraps the single updated subscription in a list because the license-log method
                // takes a collection.
                var cspSubscriptionArray = new List<CspSubscriptionOut>();
                cspSubscriptionArray.Add(cspSubscriptionOut);
                repo.AddOrUpdateCustomerSubscriptionsInLicenseLog(cspSubscriptionArray, subscriptionIn.WapSubscriptionId, customerTenantId, subscriptionIn.AdminId);
                repo.UpdateEventsLog(subscriptionIn.WapSubscriptionId,
                                        customerTenantId,
                                        "Successfully updated CSP subscription for user. User:" + subscriptionIn.AdminId + ": " + subscriptionIn.WapSubscriptionId + ". \nOffer:" +
                                        subscriptionIn.FriendlyName + ". " + string.Format("\n Quantinty: From {0} to {1}", existingQuantity, subscriptionIn.Quantity),
                                        false,
                                        "System");
                repo.SaveChanges();


                using (var billingRepo = _billingRepoFactory.Create())
                {
                    // Read from a separate billing repository after the parent change has been
                    // saved.
                    var autoExpand = billingRepo.GetAppSetting("Csp",
                        "UpdateCspAddonQuantityOnLicenseIncrease");
                    // A missing setting, or a value that does not parse as true, leaves add-ons
                    // untouched.
                    if (autoExpand?.Value.TryParseBool() ?? false)
                    {
                        // The difference can be negative: going from 10 to 7 licences gives -3, so
                        // an add-on at 5 is set to 2.
                        var newAddOnquantity = subscriptionIn.Quantity - existingQuantity;
                        // Reads the parent's purchased add-ons through GetSubscriptionAddOns,
                        // which also patches the parent again as part of that read.
                        var parentSubResult = await GetSubscriptionAddOns(customerTenantId,subscriptionIn,true);
                        cspSubscriptionOut.AssociatedAddOnCount = parentSubResult.AddOnSubscriptions.Count;
                        if (parentSubResult.AddOnSubscriptions.Count > 0)
                        {
                            foreach (var addOnResult in parentSubResult.AddOnSubscriptions)
                            {
                                var cspSubscriptionIn = new CspSubscriptionIn
                                {
                                    AdminId = subscriptionIn.AdminId,
                                    CustomerTenantId = customerTenantId,
                                    Id = addOnResult.Id,
                                    Quantity = addOnResult.Quantity + newAddOnquantity,
                                    FriendlyName = addOnResult.FriendlyName
                                };
                                // Add-ons whose new quantity would be 1 or less are skipped.
                                // Example: an add-on at 3 with a difference of -2 would become 1,
                                // so it stays at 3.
                                if (cspSubscriptionIn.Quantity > 1)
                                {

                                    // Each add-on is updated in turn with its own repository,
                                    // events and license-log entry, and its status is collected on
                                    // the returned subscription. An add-on failure throws out of
                                    // this method after the parent change has already been saved.
                                    var addOnStatus = await UpdateAddOnQuantity(subscriptionIn.WapSubscriptionId, cspSubscriptionIn);
                                    if (cspSubscriptionOut.AddOnPurchaseStausList == null)
                                    {
                                        cspSubscriptionOut.AddOnPurchaseStausList = new List<CspAddOnPurchaseStatus>();
                                    }
                                    cspSubscriptionOut.AddOnPurchaseStausList.Add(addOnStatus.AddOnPurchaseStatus);
                                }

                            }
                        }
                    }

                }
                return cspSubscriptionOut;

            }
        }
        /// <summary>
        /// Overwrites offer id, parent id, quantity and name on the given object using only the
        /// order's first line item, and returns the same object. The order must have at least one
        /// line item.
        /// </summary>
        private CspSubscriptionOut GetSubAsAddOn(CspOrderIn cspOrderIn, CspSubscriptionOut sub)
        {
            sub.OfferId = cspOrderIn.LineItems[0].OfferId;
            sub.ParentSubscriptionId = cspOrderIn.ParentSubscriptionId;
            sub.Quantity = cspOrderIn.LineItems[0].Quantity;
            sub.OfferName = cspOrderIn.LineItems[0].FriendlyName;
            return sub;
        }

        /// <summary>
        /// Adds add-ons by patching the parent subscription's original order with a new order built
        /// from the input. The start event is saved before any remote call, and the parent lookup
        /// and the order patch each have their own catch with separate log and event text.
        /// Afterwards one license-log entry is written: the parent subscription, mapped and then
        /// overwritten with the first line item's details.
        /// </summary>
        public async Task<CspOrderOut> CreateAddOnSubscription(CspOrderIn cspOrderIn)
        {
            using (var repo = _cspRepoFactory.Create())
            {
                var cspAddOnOrder = ManagedApiModelHelper.GetOrderFromCspOrderIn(cspOrderIn);

                var customerTenantId = cspOrderIn.ReferenceCustomerId;
                var customerData = repo.GetCustomerProfileDataForCustomer(customerTenantId);
                var subscriptionId = customerData.SubscriptionId;

                Subscription parentSubscription = null;
                Order addOnOrderResponse = null;

                var orderLineItemsList = cspOrderIn.LineItems;
                var addonOrderLineItemsString = string.Empty;
                foreach (var line in orderLineItemsList)
                {
                    addonOrderLineItemsString += string.Format(string.Format("OfferName: {0}, OfferId: {1}, Quantity: {2};", line.FriendlyName, line.OfferId, line.Quantity));
                }

                // Unlike the other flows, the start event is saved outside any try, before the
                // parent lookup.
                repo.UpdateEventsLog(subscriptionId,
                                        customerTenantId,
                                        "Purchasing CSP add-ons for user. User:" + cspOrderIn.WapUserId + ": " + subscriptionId + ". \nAdd-On Details:" + addonOrderLineItemsString + ". ", false, "User");

                repo.SaveChanges();

                CspOrderOut cspAddOnOrderOut = null;

                try
                {
                    // A failed parent lookup is logged and rethrown. The order patch below
                    // then reads OrderId from the parent, so the parent must exist.
                    parentSubscription = await _partnerOperations.Customers.ById(customerTenantId).Subscriptions.ById(cspOrderIn.ParentSubscriptionId).GetAsync();
                }
                catch (Exception ex)
                {
                    var error = ex.Message;
                    Log.WriteError("SelbeLix.WAP.Billing.Core", "Error fetching partner subscription details while creating add-ons for CSP Customer User. Details:\n {0}", error);
                    repo.UpdateEventsLog(subscriptionId,
                                        customerTenantId,
                                        "Error fetching partner subscription details while creating add-ons for CSP Customer User. User:" + cspOrderIn.WapUserId + ": " + subscriptionId +
                                        ". \nAdd-On Details:" + addonOrderLineItemsString + ". \nError:" + error, true, "System");

                    repo.SaveChanges();
                    throw new SelbeLixOpError(error);
                }

                try
                {
                    // The patch targets the parent's OrderId, so the add-on lines are added to the
                    // order that created the parent.
                    addOnOrderResponse = await _partnerOperations.Customers.ById(customerTenantId).Orders.ById(parentSubscription.OrderId).PatchAsync(cspAddOnOrder);
                }
                catch (Exception ex)
                {
                    var error = ex.Message;
                    Log.WriteError("SelbeLix.WAP.Billing.Core", "Error while creating add-ons for CSP Customer User. Details:\n {0}", error);
                    repo.UpdateEventsLog(subscriptionId,
                                        customerTenantId,
                                        "Error while creating add-ons for CSP Customer User. User:" + cspOrderIn.WapUserId + ": " + subscriptionId +
                                        ". \nAdd-On Details:" + addonOrderLineItemsString + ". \nError:" + error, true, "System");

                    repo.SaveChanges();
                    throw new SelbeLixOpError(error);
                }

                // The returned order output is mapped from the patch response.
                cspAddOnOrderOut = ManagedApiModelHelper.GetCspOrderOutFromOrder(addOnOrderResponse);

                var resultCspSubscriptions = new List<CspSubscriptionOut>();

                // Profile data is read again to supply the license log's subscription id.
                string customerTenantId1 = customerTenantId;
                var customerProfileData1 = repo.GetCustomerProfileDataForCustomer(customerTenantId1);
                var subscriptionId1 = customerProfileData1.SubscriptionId;

                var parCspSubscriptionOut = ManagedApiModelHelper.GetCspSubscription(parentSubscription, null);
                // The return value is discarded because GetSubAsAddOn changes
                // parCspSubscriptionOut in place.
                GetSubAsAddOn(cspOrderIn, parCspSubscriptionOut);
                resultCspSubscriptions.Add(parCspSubscriptionOut);
                repo.AddOrUpdateCustomerSubscriptionsInLicenseLog(resultCspSubscriptions, subscriptionId1, customerTenantId, cspOrderIn.WapUserId);
                repo.UpdateEventsLog(subscriptionId,
                                        customerTenantId,
                                        "Successfully purchased CSP add-ons for user. User:" + cspOrderIn.WapUserId + ": " + subscriptionId + ". \nAdd-On Details:" + addonOrderLineItemsString + ". ", false, "System");
                repo.SaveChanges();

                return cspAddOnOrderOut;
            }
        }

        /// <summary>
        /// Sets one add-on subscription to a new quantity. The existing subscription is read, the
        /// change is logged, the quantity is overwritten on that same object, and the object is
        /// patched. The license log is fed from that changed object, while the return value is
        /// mapped from the patch response.
        /// </summary>
        public async Task<CspAddonSubscriptionOut> UpdateAddOnQuantity(string wapSubscriptionId, CspSubscriptionIn subscriptionIn)
        {
            using (var repo = _cspRepoFactory.Create())
            {
                Subscription updatedAddOn = null;
                Subscription existingSubscription = null;
                try
                {
                    var subscriptionOperations = _partnerOperations.Customers.ById(subscriptionIn.CustomerTenantId).Subscriptions.ById(subscriptionIn.Id);
                    existingSubscription = await subscriptionOperations.GetAsync();
                    repo.UpdateEventsLog(wapSubscriptionId,
                                        subscriptionIn.CustomerTenantId,
                                         "Updating CSP add-ons for user. User:" + subscriptionIn.AdminId + ": " + wapSubscriptionId + ". \nAdd-On Details:Friendly name " + subscriptionIn.FriendlyName + "." +
                                         string.Format("\n Quantinty: From {0} to {1}  ", existingSubscription.Quantity, subscriptionIn.Quantity), false, "User");

                    repo.SaveChanges();
                    // Changes the object that was read, so the license-log mapping below reflects
                    // the requested quantity.
                    existingSubscription.Quantity = subscriptionIn.Quantity;
                    updatedAddOn = await subscriptionOperations.PatchAsync(existingSubscription);
                }
                catch (Exception ex)
                {
                    var error = ex.Message;
                    Log.WriteError("SelbeLix.WAP.Billing.Core", "Error while updationg add-ons for CSP Customer User. Details:\n {0}", error);
                    repo.UpdateEventsLog(wapSubscriptionId,
                                        subscriptionIn.CustomerTenantId,
                                         "Error while creating add-ons for CSP Customer User. User:" + subscriptionIn.AdminId + ": " + wapSubscriptionId + ". \n" +
                                         "Add - On Details: Friendly name " + subscriptionIn.FriendlyName + "." + string.Format("\n Quantinty: From {0} to {1}", existingSubscription.Quantity, subscriptionIn.Quantity) + "\nError:" + error, true, "System");

                    repo.SaveChanges();
                    throw new SelbeLixOpError(error);
                }

                var cspAddonSubscriptionOutList = ManagedApiModelHelper.GetCspAddonSubscription(wapSubscriptionId, updatedAddOn);

                var resultCspSubscriptions = new List<CspSubscriptionOut>();

                string customerTenantId = subscriptionIn.CustomerTenantId;
                // The license log uses the subscription id from the stored profile, while the
                // events use the wapSubscriptionId parameter.
                var customerProfileData = repo.GetCustomerProfileDataForCustomer(customerTenantId);
                var subscriptionId = customerProfileData.SubscriptionId;

                var cspSubscriptionOut = ManagedApiModelHelper.GetCspSubscription(existingSubscription, null);
                resultCspSubscriptions.Add(cspSubscriptionOut);
                repo.AddOrUpdateCustomerSubscriptionsInLicenseLog(resultCspSubscriptions, subscriptionId, customerTenantId, subscriptionIn.AdminId);
                repo.UpdateEventsLog(wapSubscriptionId,
                                        subscriptionIn.CustomerTenantId,
                                         "Successfully updated CSP add-ons for user. User:" + subscriptionIn.AdminId + ": " + wapSubscriptionId + ". \nAdd-On Details:Friendly name " + subscriptionIn.FriendlyName + "." +
                                         string.Format("\n Quantinty: From {0} to {1}  ", existingSubscription.Quantity, subscriptionIn.Quantity), false, "System");

                repo.SaveChanges();
                return cspAddonSubscriptionOutList;
            }
        }


        /// <summary>
        /// Upgrades a subscription to a target offer. A start event is saved and the upgrade is
        /// created remotely; any upgrade errors in the result end the call. Otherwise the target
        /// subscription is read back to build the result, and a success event is saved.
        /// </summary>
        public async Task<CspSubscriptionOut> UpgradeSubscription(CspSubscriptionIn subscriptionIn)
        {
            using (var repo = _cspRepoFactory.Create())
            {
                var subscriptionCollection = _partnerOperations.Customers.ById(subscriptionIn.CustomerTenantId).Subscriptions;
                var subscription = subscriptionCollection.ById(subscriptionIn.Id);
                // Converts the requested upgrade; its Quantity and TargetOffer appear in every
                // event below.
                var upgradeIn = ManagedApiModelHelper.GetUpgradeFromCspUpgradeIn(subscriptionIn.Upgrade);
                repo.UpdateEventsLog(subscriptionIn.WapSubscriptionId,
                                        subscriptionIn.CustomerTenantId,
                                         "Upgrading CSP subscripiton for user. User:" + subscriptionIn.AdminId + ": " + subscriptionIn.WapSubscriptionId + ". \n" +
                                         "Subscription Details:Friendly name " + subscriptionIn.FriendlyName + ".\n Quantity: " + upgradeIn.Quantity.ToString() + "\nTarget Offer: " + upgradeIn.TargetOffer.ToString(), false, "User");

                repo.SaveChanges();
                // Exceptions from CreateAsync itself are not caught here, so they propagate
                // without an error event.
                var upgradeResult = await subscription.Upgrades.CreateAsync(upgradeIn);

                // Upgrade failures come back in the result rather than as exceptions. Only the
                // first error's description is logged and thrown, as a CspException instead of
                // SelbeLixOpError.
                if (upgradeResult.UpgradeErrors.IsNullOrEmpty() == false)
                {
                    var error = upgradeResult.UpgradeErrors.FirstOrDefault();
                    // The null check covers a non-empty collection whose first entry is null,
                    // which gives an empty description.
                    var description = error != null ? error.Description : string.Empty;
                    Log.WriteError("SelbeLix.WAP.Billing.Core", "Error Upgrading CSP Subscription: {0}", description);
                    repo.UpdateEventsLog(subscriptionIn.WapSubscriptionId,
                                        subscriptionIn.CustomerTenantId,
                                         "Error while upgrading CSP subscripiton for user. User:" + subscriptionIn.AdminId + ": " + subscriptionIn.WapSubscriptionId + ". \n" +
                                         "Subscription Details:Friendly name " + subscriptionIn.FriendlyName + "." +
                                         "\n Quantity: " + upgradeIn.Quantity.ToString() + "\n" +
                                         "Target Offer: " + upgradeIn.TargetOffer.ToString() + " \n" +
                                         "Error: " + description, true, "System");

                    repo.SaveChanges();
                    throw new CspException(description);
                }

                Subscription partnerCenterSubscriptionResult = null;

                try
                {
                    // The result is read by the upgrade result's TargetSubscriptionId rather than
                    // by the source subscription id.
                    partnerCenterSubscriptionResult = await subscriptionCollection.ById(upgradeResult.TargetSubscriptionId).GetAsync();
                }
                catch (Exception ex)
                {
                    repo.UpdateEventsLog(subscriptionIn.WapSubscriptionId,
                                        subscriptionIn.CustomerTenantId,
                                         "Error while upgrading CSP subscripiton for user. User:" + subscriptionIn.AdminId + ": " + subscriptionIn.WapSubscriptionId + ". \n" +
                                         "Subscription Details:Friendly name " + subscriptionIn.FriendlyName + "." +
                                         "\n Quantity: " + upgradeIn.Quantity.ToString() + "\n" +
                                         "Target Offer: " + upgradeIn.TargetOffer.ToString() + " \n" +
                                         "Error: " + ex.Message, true, "System");

                    repo.SaveChanges();
                }

                var cspSubscriptionOut = ManagedApiModelHelper.GetCspSubscription(partnerCenterSubscriptionResult, null);
                repo.UpdateEventsLog(subscriptionIn.WapSubscriptionId,
                                        subscriptionIn.CustomerTenantId,
                                         "Successfully upgraded CSP subscripiton for user. User:" + subscriptionIn.AdminId + ": " + subscriptionIn.WapSubscriptionId + ". \n" +
                                         "Subscription Details:Friendly name " + subscriptionIn.FriendlyName + "." +
                                         "\n Quantity: " + upgradeIn.Quantity.ToString() + "\n" +
                                         "Target Offer: " + upgradeIn.TargetOffer.ToString(), false, "System");

                repo.SaveChanges();
                return cspSubscriptionOut;
            }
        }

        /// <summary>
        /// Reads the customer's subscribed SKUs. A remote failure is logged and thrown again
        /// wrapped; mapping runs on the collection's Items.
        /// </summary>
        public async Task<List<CspLicenseSkuOut>> GetCustomerLicense(string customerTenantId)
        {
            ResourceCollection<SubscribedSku> partnerCenterCustomerLicenseSku = null;
            try
            {
                partnerCenterCustomerLicenseSku = await _partnerOperations.Customers.ById(customerTenantId).SubscribedSkus.GetAsync();
            }
            catch (Exception ex)
            {
                var error = ex.Message;
                Log.WriteError("SelbeLix.WAP.Billing.Core", "Error getting CSP Customer's License details:\n {0}", error);
                throw new SelbeLixOpError(error);
            }

            var cspLicenseSku = ManagedApiModelHelper.GetCspLicenseSkuFromLicense(partnerCenterCustomerLicenseSku.Items);
            return cspLicenseSku;
        }

        /// <summary>
        /// Combines two reads, the user's assigned licenses and the customer's subscribed SKUs.
        /// Both are projected to ProductSku sequences and passed to AvailableLicenseOfCustomer,
        /// whose result fills AvailableLicenses.
        /// </summary>
        public async Task<CspCustomerUserLicenseInfo> GetCustomerLicenseDetails(string subscriptionId, string customerId, string userId)
        {
            IEnumerable<ProductSkuOut> assignedLicenses;
            IEnumerable<ProductSkuOut> licenses;
            try
            {
                var cspLicenseOut = await GetAssignedLicenseOfCustomerUser(customerId, userId);
                // Select is deferred, but its sources are lists already returned by the awaited
                // calls, so enumerating later makes no further remote call.
                assignedLicenses = cspLicenseOut.Select(al => al.ProductSku);
                var cspLicenseSku = await GetCustomerLicense(customerId);
                licenses = cspLicenseSku.Select(li => li.ProductSku);
            }
            catch (Exception ex)
            {
                // Errors from the inner calls arrive already wrapped once; this catch logs the
                // message a second time and wraps it again.
                var error = ex.Message;
                Log.WriteError("SelbeLix.WAP.Billing.Core", "Error getting CSP Customer's License details:\n {0}", error);
                throw new SelbeLixOpError(error);
            }
            var availableLicenses = ManagedApiModelHelper.AvailableLicenseOfCustomer(assignedLicenses, licenses);

            return new CspCustomerUserLicenseInfo
            {
                SubscriptionId = subscriptionId,
                CustomerTenantId = customerId,
                UserId = userId,
                AssignedLicenses = assignedLicenses,
                Licenses = licenses,
                AvailableLicenses = availableLicenses
            };
        }

        /// <summary>
        /// Deletes each customer profile attached to a subscription: remote cleanup through
        /// DeleteCustomerProfile, then the local profile is marked deleted on this method's
        /// repository. The finally block saves those marks whenever at least one profile was found,
        /// even if a later one failed, so profiles handled before a failure stay marked.
        /// </summary>
        public async Task DeleteCustomerProfilesForSubscription(string subscriptionId)
        {
            bool hasPendingChanges = false;
            using (var repo = _cspRepoFactory.Create())
            {
                try
                {
                    // Loads the profiles through a separate repository instance, not the one
                    // opened above.
                    var customerProfilesForSubscription = GetCustomersForSubscription(subscriptionId);
                    if (customerProfilesForSubscription.Count > 0)
                    {
                        hasPendingChanges = true;
                        foreach (var cp in customerProfilesForSubscription)
                        {
                            await DeleteCustomerProfile(cp.TenantId);
                            repo.MarkCustomerProfileAsDeleted(cp.TenantId);
                        }
                    }
                }
                catch (Exception ex)
                {
                    var error = ex.Message;
                    Log.WriteError("SelbeLix.WAP.Billing.Core", "Error deleting CSP Customer profile for the subscription {0}. Exception:\n {1}", subscriptionId, error);
                    throw new SelbeLixOpError(error);
                }
                finally
                {
                    if (hasPendingChanges)
                    {
                        repo.SaveChanges();
                    }
                }
            }
        }


        public async Task<bool> DeleteCustomerProfile(string customerTenantId)
        {
            using (var repo = _cspRepoFactory.Create())
            {
                // Opens its own repository, separate from any caller's, and commits the start
                // event before any remote work.
                var customerProfileData = repo.GetCustomerProfileDataForCustomer(customerTenantId);
                repo.UpdateEventsLog(customerProfileData.SubscriptionId,
                                            customerTenantId,
                                            "Deleting  CSP Customer Profile for user. User:" + customerProfileData.WapUserId + ": " + customerProfileData.SubscriptionId + ".", false, "System");
                repo.SaveChanges();
                try
                {
                    // Subscriptions are suspended before users are deleted. Each helper opens its
                    // own repository and writes its own start, error and success events, so a
                    // failure is logged at both levels.
                    await SuspendCspSubscriptions(customerTenantId);
                    await DeleteCustomerUsers(customerTenantId);
                    // The license log is updated only after both remote steps have succeeded.
                    repo.UpdateLicenseLog(customerTenantId);
                    repo.SaveChanges();
                }
                catch (Exception ex)
                {
                    var error = ex.Message;
                    Log.WriteError("SelbeLix.WAP.Billing.Core", "Error deleting CSP Customer's profile {0}. Exception:\n {1}", customerTenantId, error);
                    repo.UpdateEventsLog(customerProfileData.SubscriptionId,
                                        customerTenantId,
                                        "Error while deleting  CSP Customer Profile for user. User:" + customerProfileData.WapUserId + ": " + customerProfileData.SubscriptionId + ".\nError: " + error, true, "System");
                    repo.SaveChanges();
                    throw new SelbeLixOpError(error);
                }
                repo.UpdateEventsLog(customerProfileData.SubscriptionId,
                                            customerTenantId,
                                            "Successfully deleted CSP Customer Profile for user. User:" + customerProfileData.WapUserId + ": " + customerProfileData.SubscriptionId + ".", false, "System");
                repo.SaveChanges();
                return true;
            }
        }

        /// <summary>
        /// Lists the customer's users and deletes them one at a time with synchronous calls. The
        /// first failure stops the loop, and users already deleted stay deleted.
        /// </summary>
        private async Task DeleteCustomerUsers(string customerTenantId)
        {
            using (var repo = _cspRepoFactory.Create())
            {
                var customerProfileData = repo.GetCustomerProfileDataForCustomer(customerTenantId);
                repo.UpdateEventsLog(customerProfileData.SubscriptionId,
                                            customerTenantId,
                                            "Deleting all CSP customer-user for user. User:" + customerProfileData.WapUserId + ": " + customerProfileData.SubscriptionId + ".", false, "System");
                repo.SaveChanges();
                try
                {
                    var customerUsers = _partnerOperations.Customers.ById(customerTenantId).Users.Get().Items;
                    foreach (var user in customerUsers)
                    {
                        _partnerOperations.Customers.ById(customerTenantId).Users.ById(user.Id).Delete();
                    }
                }
                catch (Exception ex)
                {
                    var error = ex.Message;
                    Log.WriteError("SelbeLix.WAP.Billing.Core", "Error deleting CSP users for the customer {0}. Exception:\n {1}", customerTenantId, error);
                    repo.UpdateEventsLog(customerProfileData.SubscriptionId,
                                        customerTenantId,
                                        "Error while deleting all CSP customer-users for user. User:" + customerProfileData.WapUserId + ": " + customerProfileData.SubscriptionId + ".\nError: " + error, true, "System");
                    repo.SaveChanges();
                    throw new SelbeLixOpError(error);
                }
                repo.UpdateEventsLog(customerProfileData.SubscriptionId,
                                            customerTenantId,
                                            "Successfully deleted all CSP customer-users for user. User:" + customerProfileData.WapUserId + ": " + customerProfileData.SubscriptionId + ".", false, "System");
                repo.SaveChanges();
            }
        }

        /// <summary>
        /// Suspends each of the customer's subscriptions, add-ons included, with one patch per
        /// subscription. The first failure stops the loop, and earlier suspensions stay in place.
        /// </summary>
        private async Task SuspendCspSubscriptions(string customerTenantId)
        {
            using (var repo = _cspRepoFactory.Create())
            {

                var customerProfileData = repo.GetCustomerProfileDataForCustomer(customerTenantId);
                repo.UpdateEventsLog(customerProfileData.SubscriptionId,
                                    customerTenantId,
                                    "Suspending all CSP subscripitons for user. User:" + customerProfileData.WapUserId + ": " + customerProfileData.SubscriptionId + ".", false, "System");
                repo.SaveChanges();
                try
                {
                    var partnerCenterSubscriptions = _partnerOperations.Customers.ById(customerTenantId).Subscriptions.Get();

                    foreach (var partnerSubscription in partnerCenterSubscriptions.Items)
                    {
                        // Each patch carries only the Suspended status, not the full subscription
                        // that was read.
                        _partnerOperations.Customers.ById(customerTenantId)
                                      .Subscriptions.ById(partnerSubscription.Id)
                                      .Patch(new Subscription
                                      {
                                          Status = SubscriptionStatus.Suspended
                                      });
                    }
                }
                catch (Exception ex)
                {
                    var error = ex.Message;
                    Log.WriteError("SelbeLix.WAP.Billing.Core", "Error suspending CSP subscriptions for the customer {0}. Exception:\n {1}", customerTenantId, error);
                    repo.UpdateEventsLog(customerProfileData.SubscriptionId,
                                        customerTenantId,
                                        "Error while suspending all CSP subscripitons for user. User:" + customerProfileData.WapUserId + ": " + customerProfileData.SubscriptionId + ".\nError: " + error, true, "System");
                    repo.SaveChanges();
                    throw new SelbeLixOpError(error);
                }
                repo.UpdateEventsLog(customerProfileData.SubscriptionId,
                                    customerTenantId,
                                    "Successfully suspending all CSP subscripitons for user. User:" + customerProfileData.WapUserId + ": " + customerProfileData.SubscriptionId + ".", false, "System");
                repo.SaveChanges();
            }
        }

        /// <summary>
        /// Built from the settings read at construction; makes no remote or repository call.
        /// </summary>
        public MarketDetails GetCspMarketDetails()
        {
            return new MarketDetails
            {
                Country = _cspSettings.Market,
                Language = _cspSettings.Language,
                Culture = _cspSettings.Culture
            };
        }

        /// <summary>
        /// Deletes the customer itself in Partner Center and writes nothing to the repository or
        /// events log. Unlike the other catch blocks, which wrap the message in a new error, this
        /// one rethrows the original exception, so callers see the SDK's exception type.
        /// </summary>
        public async Task<bool> CustomerProfileDeletionForTestAccount(string customerTenantId)
        {
            try
            {
                await _partnerOperations.Customers.ById(customerTenantId).DeleteAsync();
            }
            catch (Exception ex)
            {
                var error = ex.Message;
                Log.WriteError("SelbeLix.WAP.Billing.Core", "Error deleting CSP Customer's profile:\n {0}", error);
                throw;
            }
            return true;
            
        }

        /// <summary>
        /// Fetches license usage analytics for one tenant and maps the Items. Failures are logged
        /// with the tenant id and thrown again wrapped.
        /// </summary>
        public async Task<List<CspCustomerLicensesUsageInsightsOut>> GetCustomerLicensesUsageInsights(string customerTenantId)
        {
            ResourceCollection<CustomerLicensesUsageInsights> customerLicensesUsageInsights = null;
            try
            {
                customerLicensesUsageInsights = await _partnerOperations.Customers.ById(customerTenantId).Analytics.Licenses.Usage.GetAsync();
            }
            catch (Exception ex)
            {
                var error = ex.Message;
                Log.WriteError("SelbeLix.WAP.Billing.Core", "Error getting CSP customer license usage insights for the customer {0}. Exception:\n {1}", customerTenantId, error);
                throw new SelbeLixOpError(error);
            }

            return ManagedApiModelHelper.GetCustomerLicensesUsageInsightsOut(customerLicensesUsageInsights.Items);
        }

        /// <summary>
        /// Same pattern as the usage insights above, using the deployment analytics endpoint.
        /// </summary>
        public async Task<List<CspCustomerLicensesDeploymentsInsightsOut>> GetCustomerLicensesDeploymentsInsights(string customerTenantId)
        {
            ResourceCollection<CustomerLicensesDeploymentInsights> customerLicensesDeploymentsInsights = null;

            try
            {
                customerLicensesDeploymentsInsights = await _partnerOperations.Customers.ById(customerTenantId).Analytics.Licenses.Deployment.GetAsync();
            }
            catch (Exception ex)
            {
                var error = ex.Message;
                Log.WriteError("SelbeLix.WAP.Billing.Core", "Error getting CSP customer license deployments insights for the customer {0}. Exception:\n {1}", customerTenantId, error);
                throw new SelbeLixOpError(error);
            }

            return ManagedApiModelHelper.GetCustomerLicensesDeploymentsInsightsOut(customerLicensesDeploymentsInsights.Items);
        }

        public AzureRateCard GetAzureRateCard()
        {
            // Synchronous rate-card read that passes null for both optional arguments.
            return _partnerOperations.RateCards.Azure.Get(null, null);

        }

        /// <summary>
        /// Hands the whole list to the repository and saves once, so all entries are committed in a
        /// single save.
        /// </summary>
        public void AddOrUpdateCspCustomerSubscriptions(List<CspCustomerSubscriptionsIn> allCspCustomerSubscriptionsList)
        {
            using (var repo = _cspRepoFactory.Create())
            {
                repo.AddOrUpdateCspCustomerSubscriptions(allCspCustomerSubscriptionsList);
                repo.SaveChanges();
            }

        }

        /// <summary>
        /// Calls the repository's ByAgent variant and saves once, unlike the internal flows above,
        /// which call AddOrUpdateCustomerSubscriptionsInLicenseLog on the repository directly.
        /// </summary>
        public void AddOrUpdateCustomerSubscriptionsInLicenseLog(List<CspSubscriptionOut> customerSubscriptionsList, string subscriptionId, string customerTenantId, string wapUserId)
        {
            using (var repo = _cspRepoFactory.Create())
            {
                repo.AddOrUpdateCustomerSubscriptionsInLicenseLogByAgent(customerSubscriptionsList, subscriptionId, customerTenantId, wapUserId);
                repo.SaveChanges();
            }
        }

        #endregion Interface Methods
    }
}
