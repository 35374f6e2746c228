/*
 * Wraps Windows Azure Pack admin and tenant API access for billing code: one shared helper is
 * built from CoreSettings, the auth-site and tenant-API endpoints are read from the WAP
 * configuration databases, and access tokens and API clients are then issued on demand.
 * InitWAPHelper must run before GetWAPHelper, the tenant clients or any URL builder, because it
 * sets the static instance and the static endpoint fields that the token and URL methods fall back
 * on. Every client getter requests a fresh token, using Windows or ADFS for the admin identity and
 * ASP.NET Membership for tenants. The user, subscription and add-on creation methods catch
 * failures and report them through OperationResult instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Web.Security;
using Microsoft.WindowsAzure.Management.Models;
using Microsoft.WindowsAzure.Server.AdminManagement;
using Microsoft.WindowsAzure.Server.Management;
using Microsoft.WindowsAzurePack.Samples;
using Microsoft.WindowsAzurePack.Samples.DataContracts;
using System.Data.Entity;
using System.Data.SqlClient;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Common.WAP;

namespace SelbeLix.WAP.Billing.Common
{
    /// <summary>
    /// Holds the admin credentials and options as instance state, and the endpoints discovered from
    /// the WAP databases as static fields shared by every instance. A helper built directly through
    /// the public constructor still relies on those static endpoints, which only InitWAPHelper
    /// loads.
    /// </summary>
    public class WAPAdminHelper
    {
        /// <summary>
        /// Log Source name
        /// </summary>
        public const string LogSourceName = "WAPAdminHelper";

        /// <summary>
        /// WAP Tag
        /// </summary>
        public const string WAPProTag = "WAPProTag";

        /// <summary>
        /// SiteService DBName Tag, Used in CoreSettings.
        /// </summary>
        public const string WAPProSiteDBTag = "WAPProSiteDBTag";

        /// <summary>
        /// SiteService Web Site Published Location, Used in CoreSettings.
        /// </summary>
        public const string WAPProSitePublishedTag = "WAPProSitePublishedTag";

        /// <summary>
        /// Instance Object of this class.
        /// </summary>
        private static WAPAdminHelper _instance;

        /// <summary>
        /// WAP Windows Auth Site Endpoint.
        /// </summary>
        private static string _windowsAuthSiteEndpoint;

        /// <summary>
        /// WAP Membership Auth Site Endpoint.
        /// </summary>
        private static string _membershipAuthSiteEndpoint;

        /// <summary>
        /// WAP Tenant/Web Sites API Endpoint.
        /// </summary>
        private static string _tenantApiEndpointUrl;



        /// <summary>
        /// Signature for progress listeners; each receives a single text message.
        /// </summary>
        public delegate void ProgressUpdateDelegagte(string message);

        /// <summary>
        /// Raised through UpdateProgress; it may have no subscribers.
        /// </summary>
        public event ProgressUpdateDelegagte ProgressEvent;

        #region Properties

        /// <summary>
        /// WAP Admin API Endpoint
        /// </summary>
        public string WAPAdminEndpointUrl { get; set; }

        /// <summary>
        /// WAP Admin Domain name for  validating user.
        /// </summary>
        public string WAPAdminUserDomain { get; set; }

        /// <summary>
        /// WAP Admin User name for impersonating and validating user.
        /// </summary>
        public string WAPAdminUserName { get; set; }

        /// <summary>
        /// WAP Admin User password for validating user..
        /// </summary>
        public string WAPAdminUserPassword { get; set; }

        /// <summary>
        /// WAP Admin Auth Site End point.
        /// </summary>
        public string AuthSiteEndPoint { get; set; }

        /// <summary>
        /// WAP Admin logon type (used in windows auth).
        /// </summary>
        public string WAPAdminImpersonationLogOnType { get; set; }

        /// <summary>
        /// Skip SSL Cert. Validation, Used mainly while creating Admin/ Tenant Client
        /// </summary>
        public bool IsSkipSSLCertificateValidation { get; set; }

        /// <summary>
        /// WAP Admin Auth. type, used mostly while creating Admin/ Tenant Client
        /// </summary>
        public WAP.WapAuthType WAPAdminAuthType { get; set; }

        /// <summary>
        /// Used for fetching We auth site endpoint
        /// </summary>
        public string WapServer { get; set; }

        /// <summary>
        /// Used for fetching We auth site endpoint
        /// </summary>
        public string WapServerUserName { get; set; }

        /// <summary>
        /// Used for fetching We auth site endpoint
        /// </summary>
        public string WapServerPassword { get; set; }

        /// <summary>
        /// Used for fetching We auth site endpoint
        /// </summary>
        public string IsIntegratedSecurity { get; set; }

        /// <summary>
        /// WAP Admin Helper instance.
        /// </summary>
        public static WAPAdminHelper GetWAPHelper()
        {
            // The instance exists only after InitWAPHelper has run at least once; later calls to
            // InitWAPHelper replace it.
            if (_instance != null)
            {
                return _instance;
            }
            // Fails loudly rather than returning null, so callers such as
            // AddSubscriptionAddOnAsync report a clear initialization error.
            throw new ApplicationException("WapAdminHelper has not been initialized. Please initialize using InitWAPHelper(CoreSettings).");
        }
        #endregion

        /// <summary>
        /// Replaces the shared instance and reloads the static endpoints on every call, so the most
        /// recent CoreSettings wins for all callers.
        /// </summary>
        public static void InitWAPHelper(CoreSettings cs)
        {
            // The flag arrives as a string in CoreSettings and is turned into a bool here before
            // it reaches the constructor.
            bool isSkipSSLCertificateValidation = cs.IsSkipSSLCertificateValidation.TryParseBool();
            var wapAdminAuthType = cs.WAPAdminAuthType.TryParseEnum(WapAuthType.WINDOWS); // windows type is given precedence while parsing
            // The constructor runs before the endpoint lookups, so the optional certificate
            // callback is already installed when the database reads begin.
            _instance = new WAPAdminHelper(cs.WAPAdminEndpointUrl, cs.WAPAdminUserDomain, cs.WAPAdminUserName,
                    cs.WAPAdminUserPassword, wapAdminAuthType, cs.WAPAdminImpersonationLogOnType, isSkipSSLCertificateValidation, cs.WindowsAuthSiteEndPoint, cs.WapServer, cs.IsIntegratedSecurity, cs.WapServerUserName, cs.WapServerPassword);

            // Both lookups share the same server and credentials but read different databases. If
            // WapServer is empty, both return without changing the static endpoints.
            InitWAPAuthSiteEndpoints(cs.WapServer, cs.IsIntegratedSecurity, cs.WapServerUserName, cs.WapServerPassword);
            // Sets the base URI that GetWAPTenantUrl and every tenant client and URL builder
            // depend on.
            InitWAPTenantAPIEndpoint(cs.WapServer, cs.IsIntegratedSecurity, cs.WapServerUserName, cs.WapServerPassword);
        }

        /// <summary>
        /// Only stores the values and optionally installs the certificate callback. It does not
        /// read any endpoint, so the static endpoints stay as the last InitWAPHelper call left
        /// them.
        /// </summary>
        public WAPAdminHelper(string wapAdminEndpointUrl, string wapAdminUserDomain, string wapAdminUserName,
                                string wapAdminUserPassword, WAP.WapAuthType wapAdminAuthType, string impersonationLogOnType,
                                bool isSkipSSLCertificateValidation,
                                string authSiteEndPoint = null,
                                string wapserver = null, string isIntegratedSecurity = null, string wapServerUserName = null, string WapServerPassword = null)
        {
            // Admin credentials are kept in plain properties and passed again on every token
            // request made by GetAdminAuthToken.
            WAPAdminEndpointUrl = wapAdminEndpointUrl;
            WAPAdminUserDomain = wapAdminUserDomain;
            WAPAdminUserName = wapAdminUserName;
            WAPAdminUserPassword = wapAdminUserPassword;
            WAPAdminImpersonationLogOnType = impersonationLogOnType;
            IsSkipSSLCertificateValidation = isSkipSSLCertificateValidation;
            AuthSiteEndPoint = authSiteEndPoint;
            WapServer = wapserver;
            IsIntegratedSecurity = isIntegratedSecurity;
            WapServerUserName = wapServerUserName;
            this.WapServerPassword = WapServerPassword;
            WAPAdminAuthType = wapAdminAuthType;

            // Init must run after IsSkipSSLCertificateValidation is assigned, because it reads
            // that property.
            Init();
        }

        /// <summary>
        /// Changes the process-wide ServicePointManager setting, so the effect reaches every HTTP
        /// call in the process, not only this helper. Nothing shown here ever removes the callback
        /// once it is set.
        /// </summary>
        private void Init()
        {
            // Compares against the same static method group, so creating many helpers does not
            // reassign the global callback each time.
            if (IsSkipSSLCertificateValidation // don't reassign it.
                && ServicePointManager.ServerCertificateValidationCallback != RemoteCertificateValidationCallback)
            {
                ServicePointManager.ServerCertificateValidationCallback = RemoteCertificateValidationCallback;
            }
        }

        /// <summary>
        /// Reads WAP Auth site endpoint for user specific namespaces.
        /// </summary>
        /// <param name="wapServer">WAP Database server machine name.</param>
        /// <param name="useIntegratedSecurity"> WAP Database server Authentication info.</param>
        /// <param name="wapServerUserName">WAP Database server Authentication info.</param>
        /// <param name="wapServerPassword">WAP Database server Authentication info.</param>
        private static void InitWAPAuthSiteEndpoints(string wapServer, string useIntegratedSecurity, string wapServerUserName, string wapServerPassword)
        {
            // Without a server name there is no database to query, so the auth-site fields keep
            // whatever value they had before (null on first use).
            if (string.IsNullOrEmpty(wapServer))
            {
                return; //can't read anything
            }

            // Targets the portal configuration store database on the given server.
            var sqb = new SqlConnectionStringBuilder
            {
                DataSource = wapServer,
                InitialCatalog = "Microsoft.MgmtSvc.PortalConfigStore"
            };
            // bool.TryParse accepts "true" or "false" in any letter case. Null, empty or any other
            // text leaves the value false. For example, "True" selects integrated security, while
            // "yes" falls back to SQL login with the given user name and password.
            var isIntegrated = false;
            bool.TryParse(useIntegratedSecurity, out isIntegrated);
            if (!isIntegrated)
            {
                // User name and password are only added for SQL authentication; with integrated
                // security the process identity is used.
                sqb.UserID = wapServerUserName;
                sqb.Password = wapServerPassword;
            }
            sqb.IntegratedSecurity = isIntegrated;
            var connectionString = sqb.ConnectionString;
            // Any failure here, such as connecting, querying or finding an expected row, is logged
            // and swallowed. Initialization then carries on with the affected endpoint left at its
            // previous value.
            try
            {
                var context = new DbContext(connectionString);
                // Reads every namespace's Authentication.Fqdn row in a single query; the two auth
                // sites are then picked out in memory by Namespace.
                var data = context.Database.SqlQuery<WapEndpointSettings>("Select * from Config.Settings Where Name = 'Authentication.Fqdn'").ToList();
                // Used by GetAdminAuthToken as the fallback Windows auth site when no endpoint is
                // passed in.
                _windowsAuthSiteEndpoint = data.Where(e => e.Namespace == "WindowsAuthSite").FirstOrDefault().Value;
                // Used by GetTenantAuthToken as the fallback membership auth site.
                _membershipAuthSiteEndpoint = data.Where(e => e.Namespace == "AuthSite").FirstOrDefault().Value;
            }
            catch (Exception ex)
            {
                Log.WriteError(LogSourceName, "Initiating WAP Auth Site End points failed. \nException:\n" + ex);
            }
        }

        /// <summary>
        /// Reads Tenant API endpoint for User Specific namespaces.
        /// </summary>
        /// <param name="wapServer">WAP Database server machine name.</param>
        /// <param name="useIntegratedSecurity"> WAP Database server Authentication info.</param>
        /// <param name="wapServerUserName">WAP Database server Authentication info.</param>
        /// <param name="wapServerPassword">WAP Database server Authentication info.</param>
        private static void InitWAPTenantAPIEndpoint(string wapServer, string useIntegratedSecurity, string wapServerUserName, string wapServerPassword)
        {
            // Same early exit as the auth-site lookup; the tenant endpoint stays unset, and
            // GetWAPTenantUrl later has no base URI to build.
            if (string.IsNullOrEmpty(wapServer))
            {
                return; //can't read anything
            }

            // Unlike the auth-site lookup, this reads the main store database rather than the
            // portal configuration store.
            var sqb = new SqlConnectionStringBuilder
            {
                DataSource = wapServer,
                InitialCatalog = "Microsoft.MgmtSvc.Store"
            };
            // Same credential selection as InitWAPAuthSiteEndpoints: only a case-insensitive
            // "true" turns on integrated security.
            var isIntegrated = false;
            bool.TryParse(useIntegratedSecurity, out isIntegrated);
            if (!isIntegrated)
            {
                sqb.UserID = wapServerUserName;
                sqb.Password = wapServerPassword;
            }
            sqb.IntegratedSecurity = isIntegrated;
            var connectionString = sqb.ConnectionString;
            try
            {
                var context = new DbContext(connectionString);
                // The setting name here is plain Fqdn, filtered to the TenantAPI namespace below.
                var data = context.Database.SqlQuery<WapEndpointSettings>("Select * from Config.Settings Where Name = 'Fqdn'").ToList();
                // Becomes the base of every tenant URL; GetWAPTenantUrl passes this string
                // straight to the Uri constructor.
                _tenantApiEndpointUrl = data.Where(e => e.Namespace == "TenantAPI").FirstOrDefault().Value;
            }
            catch (Exception ex)
            {
                Log.WriteError(LogSourceName, "Initiating WAP Tenant Api End points failed. \nException:\n" + ex);
            }
        }
        /// <summary>
        /// Returns true for every certificate, chain and policy error. Init installs it as the
        /// global validation callback only when IsSkipSSLCertificateValidation is set.
        /// </summary>
        public static bool RemoteCertificateValidationCallback(Object sender, X509Certificate certificate,
            X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            return true;
        }

        /// <summary>
        /// Returns the existing user if the email is already known, and otherwise creates both a
        /// Membership account and a WAP user. For an existing user, the supplied password must pass
        /// Membership validation.
        /// </summary>
        public async Task<OperationResult> CreateUser(string emailId, string password = null)
        {
            User createdUser = null;
            try
            {
                // Any lookup failure is treated as "user does not exist", so errors from
                // GetUserAsync lead to the creation path instead of being reported.
                createdUser = await GetAdminClient().GetUserAsync(emailId);
            }
            catch (Exception)
            {
            }
            if (createdUser == null)
            {
                //Create user
                if (string.IsNullOrEmpty(password))
                {
                    // Membership.GeneratePassword(9, 2) yields a 9-character password with at
                    // least 2 non-alphanumeric characters. It is used only when the caller
                    // supplied none.
                    password = Membership.GeneratePassword(9, 2);
                }
                createdUser = new User
                {
                    Email = emailId,
                    Name = emailId,
                    State = UserState.Enabled
                };
                try
                {
                    // The Membership account is created first, so the tenant can later sign in
                    // through the membership auth site. If the WAP call below then fails, the
                    // Membership account already exists.
                    CreateMembershipUser(password, createdUser);
                    // Creating a user calls GetAdminClient again, so a second admin token is
                    // requested in the same CreateUser call.
                    createdUser = await GetAdminClient().CreateUserAsync(createdUser).ConfigureAwait(false);

                    var successMsg = string.Format("User: {0} Created at: {1} with Status: {2}", createdUser.Name, createdUser.CreatedTime, createdUser.State);
                    return OperationResult.GetSuccess(createdUser, "CreateUser", successMsg);
                }
                catch (Exception ex)
                {
                    // The error result carries the unsaved User object built above and the full
                    // exception text.
                    return OperationResult.GetError(MessageCode.CreateUserError, createdUser, "CreateUser", ex.ToString());
                }
            }
            //validate the password.
            bool isValidUser = Membership.ValidateUser(emailId, password);
            // Reached only when the lookup found a user. The password check below decides whether
            // the caller may act for that user.
            string msg = string.Format("User: {0} already exists. Created On: {1} with Status: {2}", createdUser.Name, createdUser.CreatedTime, createdUser.State);
            if (!isValidUser)
            {
                // The DoNotRetry code marks this as a wrong-password case rather than a passing
                // failure. No user object is returned, so the existing account's details are not
                // handed back.
                return OperationResult.GetError(MessageCode.CreateUserErrorDoNotRetry, null, "CreateUser", msg + ". User validation failed. If you are trying to create website for an existing user, you need to provide the existing tenant user id(email id) and correct tenant password received from an earlier call.");
            }
            // Success for an existing user returns the WAP user that was already stored, not a new
            // one.
            return OperationResult.GetSuccess(createdUser, "CreateUser", msg);
        }

        /// <summary>
        /// Makes sure a Membership account with the email as both user name and address exists, and
        /// tolerates the case where one already does.
        /// </summary>
        private static void CreateMembershipUser(string password, User user)
        {
            try
            {
                // Skips creation when the user is already present; the password of that existing
                // account is not changed.
                if (Membership.GetUser(user.Email) == null)
                {
                    Membership.CreateUser(user.Email, password, user.Email);
                }
            }
            catch (MembershipCreateUserException mex)
            {
                // Covers a race where the name is taken between the check and CreateUser. It
                // matches on the exact message text, so any other wording is rethrown.
                if (mex.Message == "The username is already in use.")
                {
                    //OK continue
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Provisions a new subscription to a plan for an existing WAP user, after two gate checks
        /// on the plan: a VAC limit and an invitation code.
        /// </summary>
        public async Task<OperationResult> CreateSubscription(string userEmailId, string planId, string friendlyName = null, string invitationCode = null, bool hasVacSubscription = false)
        {
            try
            {
                AdminManagementClient adminClient = GetAdminClient();
                // Throws when the user is not found, and the outer catch then reports that as a
                // CreateSubscriptionError.
                var user = await adminClient.GetUserAsync(userEmailId);
                var azureProvisioningInfo = new AzureProvisioningInfo
                {
                    AccountAdminLiveEmailId = user.Email,
                    AccountAdminLivePuid = user.Name,
                    ServiceAdminLiveEmailId = user.Email,
                    ServiceAdminLivePuid = ""
                };
                // When no friendly name is supplied, the plan id is used as the subscription name.
                azureProvisioningInfo.FriendlyName = friendlyName ?? planId;
                azureProvisioningInfo.PlanId = planId;
                // The subscription id is generated here on the client side rather than assigned by
                // the server.
                azureProvisioningInfo.SubscriptionId = Guid.NewGuid();
                // vac changes
                var plan = await adminClient.GetPlanAsync(planId);
                // VAC is enabled only when the plan has a quota for
                // Constants.RegisteredServiceName whose EnableVac setting parses as true. For
                // example, a plan with EnableVac = "true" and hasVacSubscription = true is
                // rejected, while EnableVac = "false" always passes this check.
                var vacQuota = plan.ServiceQuotas.FirstOrDefault(s => s.ServiceName.Equals(Constants.RegisteredServiceName));
                var vacSetting = vacQuota == null ? null : vacQuota.Settings.FirstOrDefault(s => s.Key.Equals("EnableVac"));
                var isVacEnabled = vacSetting != null && vacSetting.Value.TryParseBool();
                if (isVacEnabled && hasVacSubscription)
                {
                    string failedMsg = string.Format("Creating Subscription failed. You have a VAC subscription already");
                    return OperationResult.GetError(MessageCode.CreateSubscriptionError, null, "CreateSubscription", failedMsg);
                }
                // Plain string inequality: a plan with no invitation code accepts only a null
                // invitationCode, and an empty string does not match null.
                if (plan.InvitationCode != invitationCode)
                {
                    string failedMsg = string.Format("Creating Subscription failed. Invalid invitation code");
                    return OperationResult.GetError(MessageCode.CreateSubscriptionError, null, "CreateSubscription", failedMsg);
                }

                // Reached only after both checks pass, so rejected requests never provision
                // anything.
                AdminSubscription subscription = await adminClient.ProvisionSubscriptionAsync(azureProvisioningInfo).ConfigureAwait(false);

                string msg = string.Format("Subscription: {0} - {1}, State: {2}", subscription.SubscriptionName, subscription.SubscriptionID, subscription.State);

                return OperationResult.GetSuccess(subscription, "CreateSubscription", msg);
            }
            catch (Exception ex)
            {
                Log.WriteError(LogSourceName, "Creating Subscription failed. \nException:\n" + ex);
                // Only the exception message is returned to the caller; the full exception text
                // goes to the log.
                return OperationResult.GetError(MessageCode.CreateSubscriptionError, null, "CreateSubscription", ex.Message);
            }
        }

        /// <summary>
        /// Can be used for adding subscription to Resource as well as subscription to AddOn.
        /// </summary>
        public async static Task<OperationResult> AddSubscriptionAddOnAsync(string subscriptionId, string addOnId)
        {
            try
            {
                // Static method, so it uses the shared instance and fails with a logged error
                // result if InitWAPHelper has not run.
                var wapAdmin = WAPAdminHelper.GetWAPHelper();

                var addOnReference = new PlanAddOnReference
                {
                    AddOnId = addOnId
                };

                // Sends only the add-on id; the returned reference supplies the id shown in the
                // success message.
                PlanAddOnReference planAddOnReference = await wapAdmin.GetAdminClient().SubscribeToAddOn(subscriptionId, addOnReference);

                var successMsg = string.Format("AddOn: {0}", planAddOnReference.AddOnId);
                return OperationResult.GetSuccess(planAddOnReference, "AddSubscriptionAddOnAsync", successMsg);
            }
            catch (Exception ex)
            {
                Log.WriteError(LogSourceName, "Adding Add-On '{0}' to Subscription '{1}' failed.\nException:\n{2} ", addOnId, subscriptionId, ex);
                return OperationResult.GetError(MessageCode.AddSubscriptionAddOnError, null, "Adding Add-On to Subscription failed", ex.Message);
            }
        }

        /// <summary>
        /// Blocks on the async call with .Result, so a failure surfaces wrapped in an
        /// AggregateException rather than the original exception.
        /// </summary>
        public PlanAddOn GetPlanAddOnById(string addOnId)
        {
            AdminManagementClient adminClient = GetAdminClient();
            PlanAddOn planAddOn = adminClient.GetAddOnAsync(addOnId).Result;
            return planAddOn;
        }

        /// <summary>
        /// Unlike CreateSubscription, no exception is caught here; a missing plan or auth failure
        /// reaches the caller.
        /// </summary>
        public async Task<Plan> GetPlan(string planId)
        {
            AdminManagementClient adminClient = GetAdminClient();
            Plan plan = await adminClient.GetPlanAsync(planId);
            return plan;
        }

        /// <summary>
        /// Exceptions from token issuance or the lookup reach the caller unchanged.
        /// </summary>
        public async Task<AdminSubscription> GetAdminSubscription(string subscriptionId)
        {
            AdminManagementClient adminClient = GetAdminClient();
            AdminSubscription subscription = await adminClient.GetSubscriptionAsync(subscriptionId);
            return subscription;
        }

        /// <summary>
        /// Lists the quota setting named quotaName for every plan that contains the service
        /// serviceName. Plans without that service are left out, and plans that have the service
        /// but lack the setting still appear, with a null QuotaValue.
        /// </summary>
        public async Task<List<PlanServiceQuota>> GetPlanServiceQuotas(string serviceName, string quotaName)
        {
            List<PlanServiceQuota> retVal = new List<PlanServiceQuota>();
            AdminManagementClient adminClient = GetAdminClient();
            // All plans are listed, whatever their state, unlike GetAllPublicPlans, which keeps
            // only enabled ones.
            PlanList plans = await adminClient.ListPlansAsync(false);

            foreach (Plan plan in plans)
            {
                // Plans without any service quotas are skipped instead of causing a null
                // dereference.
                if (plan.ServiceQuotas != null)
                {
                    ServiceQuota resourceQuota = plan.ServiceQuotas.FirstOrDefault(s => s.ServiceName == serviceName);

                    if (resourceQuota != null)
                    {
                        PlanServiceQuota planServiceQuota = new PlanServiceQuota
                        {
                            PlanId = plan.Id,
                            PlanName = plan.DisplayName,
                            QuotaName = quotaName,
                            QuotaValue = null
                        };
                        // The entry is added before its value is looked up, so it stays in the
                        // list with QuotaValue null when the setting is absent.
                        retVal.Add(planServiceQuota);

                        // For example, with quotaName "Profile" and a setting Profile = "gold",
                        // QuotaValue becomes "gold"; with no Profile key it stays null.
                        var setting = resourceQuota.Settings.FirstOrDefault(t => t.Key == quotaName);
                        if (setting != null)
                        {
                            planServiceQuota.QuotaValue = setting.Value;
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns only plans in the Enabled state; any failure is logged and yields an empty list,
        /// never null.
        /// </summary>
        public async Task<List<Plan>> GetAllPublicPlans()
        {
            List<Plan> retVal = new List<Plan>();
            try
            {
                AdminManagementClient adminClient = GetAdminClient();
                PlanList offers = await adminClient.ListPlansAsync(false);

                // Replaces the empty default list only when listing succeeds.
                retVal = offers.Where(plan => plan.State == PlanState.Enabled).ToList();


            }
            catch (Exception ex)
            {
                Log.WriteError(LogSourceName, "Exception fetching the WAP Plans. \nException:\n" + ex);
            }
            return retVal;
        }

        /// <summary>
        /// Returns null when the plan cannot be fetched, because the exception is logged and a null
        /// plan is passed on.
        /// </summary>
        public async Task<String> GetServiceQuota(string planId, string serviceName, string quotaName)
        {
            Plan plan = null;
            try
            {
                plan = await GetPlan(planId);
            }
            catch (Exception ex)
            {
                Log.WriteError(LogSourceName, "Exception fetching the WAP Plan for PlanId: " + planId + "\nException:\n" + ex);
            }
            // GetPlanProfileId handles the null plan, so a fetch failure and a missing quota both
            // produce null.
            return GetPlanProfileId(serviceName, quotaName, plan);
        }

        /// <summary>
        /// Gets  planId/Quotaid
        /// </summary>
        public static String GetPlanProfileId(string serviceName, string quotaName, Plan plan)
        {
            // A null plan or a plan with no quotas both mean "no value", not an error.
            if (plan == null || plan.ServiceQuotas == null)
            {
                return null;
            }
            // Only the first quota with a matching service name is checked, and service names are
            // compared case-sensitively.
            ServiceQuota siteServiceQuota = plan.ServiceQuotas.FirstOrDefault(s => s.ServiceName == serviceName);
            if (siteServiceQuota != null)
            {
                var setting = siteServiceQuota.Settings.FirstOrDefault(t => t.Key == quotaName);
                if (setting != null)
                {
                    return setting.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Same pattern as GetAllPublicPlans: keeps enabled add-ons, and on failure logs and
        /// returns an empty list.
        /// </summary>
        public async Task<List<PlanAddOn>> GetAllPublicAddOns()
        {
            List<PlanAddOn> retVal = new List<PlanAddOn>();
            try
            {
                AdminManagementClient adminClient = GetAdminClient();
                PlanAddOnList addOns = await adminClient.ListAddOnsAsync(false);

                retVal = addOns.Where(planAddOn => planAddOn.State == PlanState.Enabled).ToList();


            }
            catch (Exception ex)
            {
                Log.WriteError(LogSourceName, "Exception fetching the WAP Plans. \nException:\n" + ex);
            }

            return retVal;
        }

        /// <summary>
        /// Gets  addOnId/Quotaid
        /// </summary>
        public static String GetAddOnQuotaValue(string serviceName, string quotaName, PlanAddOn plan)
        {
            // Same lookup as GetPlanProfileId, applied to an add-on's service quotas; null at any
            // step yields null.
            if (plan == null || plan.ServiceQuotas == null)
            {
                return null;
            }
            ServiceQuota siteServiceQuota = plan.ServiceQuotas.FirstOrDefault(s => s.ServiceName == serviceName);
            if (siteServiceQuota != null)
            {
                var setting = siteServiceQuota.Settings.FirstOrDefault(t => t.Key == quotaName);
                if (setting != null)
                {
                    return setting.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Filters subscriptions by the given email, ordered by the account admin email property.
        /// </summary>
        public async Task<QueryResult<AdminSubscription>> GetSubscriptions(string userEmailId)
        {
            var userQuery = new Query
            {
                SortProperty = "AccountAdminLiveEmailId",
                Filter = userEmailId
            };
            var subscriptions = await GetAdminClient().ListSubscriptionsAsync(userQuery);
            return subscriptions;
        }

        /// <summary>
        /// Each call fetches a new admin token and builds a new client, so callers that need
        /// several operations make one token request per call.
        /// </summary>
        public AdminManagementClient GetAdminClient()
        {
            var accessToken = GetAdminAuthToken(WAPAdminUserDomain, WAPAdminUserName, WAPAdminUserPassword, AuthSiteEndPoint);
            // Admin calls go to WAPAdminEndpointUrl, while the tenant clients below go to the
            // discovered tenant API endpoint.
            var adminManagementClient = new AdminManagementClient(new Uri(WAPAdminEndpointUrl), new TokenMessageProcessingHandler(accessToken));
            return adminManagementClient;
        }


        /// <summary>
        /// Uses the admin identity against the tenant API base URI, which needs the endpoint loaded
        /// by InitWAPHelper.
        /// </summary>
        public ManagementClient GetClient()
        {
            var accessToken = GetAdminAuthToken(WAPAdminUserDomain, WAPAdminUserName, WAPAdminUserPassword, AuthSiteEndPoint);
            return new ManagementClient(GetWAPTenantUrl(), new TokenMessageProcessingHandler(accessToken));
        }

        /// <summary>
        /// Same admin token as GetAdminClient, but aimed at the tenant API.
        /// </summary>
        public TenantManagementClient GetTenantClientAsAdmin()
        {
            var accessToken = GetAdminAuthToken(WAPAdminUserDomain, WAPAdminUserName, WAPAdminUserPassword, AuthSiteEndPoint);
            var tenantManagementClient = new TenantManagementClient(GetWAPTenantUrl(), accessToken);
            return tenantManagementClient;
        }

        /// <summary>
        /// Signs in as the tenant through Membership rather than as the admin. A null
        /// authSiteEndPoint falls back to the discovered membership auth site.
        /// </summary>
        public TenantManagementClient GetTenantClient(string userName, string password, string authSiteEndPoint = null)
        {
            var accessToken = GetTenantAuthToken(userName, password, authSiteEndPoint);
            return new TenantManagementClient(GetWAPTenantUrl(), accessToken);
        }

        /// <summary>
        /// Chooses the token issuer from WAPAdminAuthType. Only Windows authentication can fall
        /// back to the endpoint discovered in the database; ADFS needs an explicit endpoint.
        /// </summary>
        public string GetAdminAuthToken(string domainName, string userName, string password, string authSiteEndPoint)
        {
            string accessToken;
            switch (WAPAdminAuthType)
            {
                case WapAuthType.WINDOWS:
                    // Null or empty counts as "not configured", and the discovered Windows auth
                    // site is used instead.
                    if (string.IsNullOrEmpty(authSiteEndPoint))
                    {
                        authSiteEndPoint = _windowsAuthSiteEndpoint;
                    }
                    accessToken = WindowsTokenIssuer.GetWindowsAuthToken(authSiteEndPoint,
                        domainName, userName, password, WAPAdminImpersonationLogOnType, true);
                    break;
                case WapAuthType.ADFS:
                    // No discovered fallback exists for ADFS, so a missing endpoint is an
                    // immediate error.
                    if (string.IsNullOrEmpty(authSiteEndPoint))
                    {
                        throw new ApplicationException("WAP Admin ADFS Auth Site is not configured.");
                    }
                    accessToken = ADFSTokenIssuer.GetAdfsAuthToken(authSiteEndPoint, domainName, userName, password);
                    break;
                // Any other enum value is rejected, so adding a new auth type needs a case here.
                default:
                    throw new ApplicationException("Unsupported WAP Admin Authentication Type: " + WAPAdminAuthType);
            }
            return accessToken;
        }

        /// <summary>
        /// A null or empty endpoint falls back to the membership auth site read by
        /// InitWAPAuthSiteEndpoints.
        /// </summary>
        public string GetTenantAuthToken(string userName, string password, string membershipAuthSiteEndpoint = null)
        {
            if (string.IsNullOrEmpty(membershipAuthSiteEndpoint))
            {
                membershipAuthSiteEndpoint = _membershipAuthSiteEndpoint;
            }
            // The skip-certificate flag is passed through to the token issuer as well as being
            // applied globally in Init.
            string accessToken = AspNetMembershipTokenIssuer.GetMembershipAuthToken(membershipAuthSiteEndpoint, userName, password, IsSkipSSLCertificateValidation);
            return accessToken;
        }

        /// <summary>
        /// Returns the email of every user in the page returned by ListUsersAsync, ordered by
        /// email; no filter is applied.
        /// </summary>
        public async Task<List<string>> GetUsersEmailAsync()
        {
            var query = new Query()
            {
                SortProperty = "Email"
            };
            var users = await GetAdminClient().ListUsersAsync(query);
            return users.items.Select(u => u.Email).ToList();
        }

        public Uri GetSqlServiceDatabaseUrl(string subscriptionId)
        {
            string rp = string.Format("{0}/services/{1}", subscriptionId.ToLower(), "sqlservers/databases");
            return new Uri(GetWAPTenantUrl(), rp);
        }

        public Uri GetWebSitesUrl(string subscriptionId)
        {
            string wsp = string.Format("{0}/services/{1}", subscriptionId.ToLower(), "webspaces/defaultwebspace/sites");
            return new Uri(GetWAPTenantUrl(), wsp);
        }

        public Uri GetWebSitesUrl(string subscriptionId, string siteName)
        {
            // siteName is inserted as given, without escaping or lower-casing, unlike the
            // subscription id.
            string wsp = string.Format("{0}/services/{1}/{2}", subscriptionId.ToLower(), "webspaces/defaultwebspace/sites", siteName);
            return new Uri(GetWAPTenantUrl(), wsp);
        }

        public Uri GetWebSitesUrl(string subscriptionId, string siteName, string operation)
        {
            // Adds an operation segment after the site name, for example
            // ".../sites/mysite/config".
            string wsp = string.Format("{0}/services/{1}/{2}/{3}", subscriptionId.ToLower(), "webspaces/defaultwebspace/sites", siteName, operation);
            return new Uri(GetWAPTenantUrl(), wsp);
        }

        /// <summary>
        /// The relative paths above are resolved against this base using standard Uri rules. If the
        /// stored endpoint has a path without a trailing slash, its last segment is replaced
        /// instead of extended.
        /// </summary>
        private Uri GetWAPTenantUrl()
        {
            // Throws if the tenant endpoint was never loaded, because the Uri constructor rejects
            // null.
            return new Uri(_tenantApiEndpointUrl);
        }

        /// <summary>
        /// Raises ProgressEvent only when there are subscribers, so calling it with no listeners
        /// does nothing.
        /// </summary>
        private void UpdateProgress(string message)
        {
            if (ProgressEvent != null)
            {
                ProgressEvent(message);
            }
        }
    }
}
