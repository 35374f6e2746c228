/*
 * Reads and writes tenant billing profiles and their signup state. Most methods open a fresh
 * repository from the factory, do their work in that one unit of work, and dispose it before
 * returning. Reads join basic profiles to payment profiles by casting the same repository to
 * IPaymentRepository, and attach state lists to US and CA countries. Writes stamp audit fields or
 * signup states, call SaveChanges, and some then send signup emails through
 * UserSignupNotificationHelper. The settings methods either deserialize a settings group's JSON
 * and run a bulk update, or persist serialized settings through a SettingsGroupService handler and
 * read them back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelbeLix.Billing.AppSettings.Model;
using SelbeLix.Billing.WAP.Services.Contracts;
using SelbeLix.Billing.WAP.Services.Settings;
using SelbeLix.Payment.Contracts.DataContracts;
using SelbeLix.Payment.Contracts.Interfaces;
using SelbeLix.Payment.Persistence.Sql;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Contracts.Repository;
using SelbeLix.Billing.WAP.Settings;
using Newtonsoft.Json;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Settings;
using WebApi.OutputCache.Core.Cache;


namespace SelbeLix.Billing.WAP.Services
{
    public class UserProfileService : IUserProfileService
    {
        /// <summary>
        /// The only state the service keeps between calls; a repository is never shared across
        /// public calls, because each call creates and disposes its own.
        /// </summary>
        private readonly ISelbeLixBillingRepositoryFactory _repositoryFactory;

        public UserProfileService(ISelbeLixBillingRepositoryFactory repositoryFactory)
        {
            _repositoryFactory = repositoryFactory;
        }

        public IEnumerable<TenantBasicProfile> GetTenantBasicProfiles()
        {
            using (var selbeLixBillingRepository = _repositoryFactory.Create())
            {
                // ToList runs the query and the projection while the repository is still open;
                // returning the lazy sequence would enumerate it after the using block has
                // disposed the repository.
                return selbeLixBillingRepository.GetTenantBasicProfiles()
                    .Select(x => new TenantBasicProfile(x)).ToList();
            }
        }
        public List<TenantFullProfile> GetTenantFullProfiles()
        {
            using (var selbeLixBillingRepository = _repositoryFactory.Create())
            {
                // Profiles still in the Unknown signup state are dropped here, so they never reach
                // the join or the result.
                var basicProfiles = selbeLixBillingRepository.GetTenantBasicProfiles()
                    .Where(x => x.SignupState != TenantSignupStateEnum.Unknown)
                    .Select(x => new TenantBasicProfile(x)).ToList();
                //No need of null check
                var paymentProfiles = new List<ITenantPaymentProfileData>();
                // With no basic profiles the payment query is skipped, so paymentProfiles stays
                // empty and so does the dictionary built from it.
                if (basicProfiles.Any())
                {
                    var profileIds = basicProfiles.Select(x => x.Id).ToList();
                    // The cast requires the repository from the factory to also implement
                    // IPaymentRepository, or it throws InvalidCastException. Only payment profiles
                    // that point at a kept basic profile are loaded.
                    paymentProfiles = ((IPaymentRepository)selbeLixBillingRepository).GetTenantPaymentProfiles()
                        .Where(x => profileIds.Contains(x.TenantBasicProfileId)).ToList();
                }
                // Keys each payment profile by its basic profile id. A second payment profile with
                // the same TenantBasicProfileId makes ToDictionary throw an ArgumentException.
                var paymentProfilesDict = paymentProfiles.ToDictionary
                                (x => (x as ITenantPaymentProfile).TenantBasicProfileId, x => x);
                var fullProfile = new List<TenantFullProfile>();
                foreach (var basicProfile in basicProfiles)
                {
                    // Only US and CA get a state list. FirstOrDefault on the key/value pairs
                    // returns a default pair when the code is missing, which leaves States null.
                    if (basicProfile.BillingCountry.Code == "US" || basicProfile.BillingCountry.Code == "CA")
                    {
                        var billingStates = BillingStatesHelper.GetBillingStates();
                        basicProfile.BillingCountry.States =
                            billingStates.FirstOrDefault(s => s.Key == basicProfile.BillingCountry.Code).Value;
                    }
                    TenantPaymentProfile paymentProfile = null;
                    // A basic profile with no dictionary entry keeps a null payment profile.
                    if (paymentProfilesDict.ContainsKey(basicProfile.Id))
                        paymentProfile = new TenantPaymentProfile(paymentProfilesDict[basicProfile.Id]);
                    // A tenant is returned only when it is invoiced manually or has a payment
                    // profile. For example, a payment-signup tenant that has not yet stored
                    // payment details is left out.
                    if(basicProfile.IsInvoiceManual || paymentProfile != null)
                        fullProfile.Add(new TenantFullProfile
                        {
                            BasicProfile = basicProfile,
                            PaymentProfile = paymentProfile
                        });
                }

                return fullProfile;
            }
        }

        internal void SetCurrencyCodeForExistingUsers(SettingsGroupIn settings)
        {
            var userProfileSettings = JsonConvert.DeserializeObject<InvoicePdfSettings>(settings.EntityJson);
            // When ApplyCurrencyCode is false nothing is read or written.
            if (!userProfileSettings.ApplyCurrencyCode) return;
            // Only element 0 of DefaultCurrencyCode.SplitX(',') is applied to the tenant profiles.
            var currencyCode = userProfileSettings.DefaultCurrencyCode.SplitX(',')[0];
            using (var selbeLixBillingRepository = _repositoryFactory.Create())
            {
                // A single repository-wide update that SaveChanges then commits.
                selbeLixBillingRepository.UpdateCurrencyCodeInTenantProfile(currencyCode);
                selbeLixBillingRepository.SaveChanges();
            }
        }

        internal void UpdateMonthlyFeeExistingSubscriptions(SettingsGroupIn settings)
        {
            var userProfileSettings = JsonConvert.DeserializeObject<InvoicePdfSettings>(settings.EntityJson);
            using (var selbeLixBillingRepository = _repositoryFactory.Create())
            {
                // Unlike the currency method, no flag gates this call, so it runs on every
                // invocation and passes the prorate setting straight through.
                selbeLixBillingRepository.UpdateMonthlyFeeForSubscriptionsInCurrentBillingCycle(userProfileSettings.ProrateMonthlyFeeInPricingProfiles);
                selbeLixBillingRepository.SaveChanges();
            }

        }

        public TenantFullProfile GetTenantProfileByUserId(string userId)
        {
            using (var selbeLixBillingRepository = _repositoryFactory.Create())
            {
                var basicProfile =
                    selbeLixBillingRepository.GetTenantProfileByUserId(userId);
                // Callers get null rather than an empty profile when the user has none.
                if (basicProfile == null) return null;
                // A payment profile is optional. If several match, FirstOrDefault takes the first
                // one the query yields.
                var paymentProfile = ((IPaymentRepository)selbeLixBillingRepository).GetTenantPaymentProfiles()
                   .FirstOrDefault(x => x.TenantBasicProfileId == basicProfile.Id);
                TenantPaymentProfile tenantPaymentProfile = null;
                // The full profile then carries a null PaymentProfile, so consumers must allow for
                // that.
                if (paymentProfile != null) tenantPaymentProfile = new TenantPaymentProfile(paymentProfile);
                var tenantBasicProfile = new TenantBasicProfile(basicProfile);
                return new TenantFullProfile
                {
                    BasicProfile = tenantBasicProfile,
                    PaymentProfile = tenantPaymentProfile
                };
            }
        }

        /// <summary>
        /// Approves the signup request.
        /// </summary>
        /// <param name="tenantProfileId">The tenant profile identifier.</param>
        public void ApproveSignupRequest(long tenantProfileId)
        {
            using (var selbeLixBillingRepository = _repositoryFactory.Create())
            {
                selbeLixBillingRepository.ApproveSignupRequest(tenantProfileId);
                // The new state is saved and this repository disposed before the notification
                // runs, and the notification opens its own repository.
                selbeLixBillingRepository.SaveChanges();
            }
            // Approval and rejection share this notification call; it receives only the profile
            // id.
            SendSignupEmailNotification(tenantProfileId);
        }

        /// <summary>
        /// Rejects the signup request.
        /// </summary>
        /// <param name="tenantProfileId">The tenant profile identifier.</param>
        public void RejectSignupRequest(long tenantProfileId)
        {
            using (var selbeLixBillingRepository = _repositoryFactory.Create())
            {
                selbeLixBillingRepository.RejectSignupRequest(tenantProfileId);
                selbeLixBillingRepository.SaveChanges();
            }
            // Same order as approval: save, dispose, then notify.
            SendSignupEmailNotification(tenantProfileId);
        }

        /// <summary>
        /// Deletes the user profile. Method used for admin operations.
        /// </summary>
        /// <param name="tenantProfileId">The tenant profile identifier.</param>
        public void DeleteUserProfile(long tenantProfileId)
        {
            using (var selbeLixBillingRepository = _repositoryFactory.Create())
            {
                //Get the userId and delete the TenantProfile & PaymentProfile existing for the user
                var userId = selbeLixBillingRepository.GetTenantProfileUserIdById(tenantProfileId);
                // The user id is resolved from the profile id first, because the delete works per
                // user and removes the payment profile along with the tenant profile.
                selbeLixBillingRepository.DeleteUserProfileAndPaymentProfileOfUser(userId);
                selbeLixBillingRepository.SaveChanges();
            }
        }

        /// <summary>
        /// Method to Create User Profile
        /// </summary>
        /// <param name="tenantBasicProfileIn"></param>
        /// <param name="createdBy"></param>
        /// <returns></returns>
        public ITenantBasicProfile CreateUserProfile(TenantBasicProfileIn tenantBasicProfileIn, string createdBy)
        {
            using (var selbeLixBillingRepository = _repositoryFactory.Create())
            {
                // One timestamp feeds Created, LastUpdated and SignupDate, so all three hold the
                // same value for a new profile.
                var created = DateTime.UtcNow;
                // Manual invoicing starts the tenant in SignupInvoice, and anything else in
                // SignupPayment.
                var state = tenantBasicProfileIn.IsInvoiceManual ? TenantSignupStateEnum.SignupInvoice : TenantSignupStateEnum.SignupPayment;
                var tenantBasicProfile = new TenantBasicProfile(tenantBasicProfileIn)
                {
                    Created = created,
                    CreatedBy = createdBy,
                    LastUpdated = created,
                    LastUpdatedBy = createdBy,
                    SignupState = state,
                    SignupDate = created
                };
                var basicProfile = selbeLixBillingRepository.AddTenantProfile(tenantBasicProfile);
                // The profile is saved before the pending-request email is sent with its Id and
                // the same repository.
                selbeLixBillingRepository.SaveChanges();
                if (tenantBasicProfileIn.IsInvoiceManual)
                {
                    UserSignupNotificationHelper.SendPendingSignupRequestEmailNotification(basicProfile.Id, selbeLixBillingRepository);
                }
                return basicProfile;
            }
        }

        /// <summary>
        /// Method to Update Tenant Profile
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="tenantBasicProfileIn"></param>
        /// <param name="updatedBy"></param>
        /// <returns></returns>
        public ITenantBasicProfile UpdateTenantProfile(string userId,
            TenantBasicProfileUpdateIn tenantBasicProfileIn, string updatedBy)
        {
            using (var selbeLixBillingRepository = _repositoryFactory.Create())
            {
                // Sending EMAIL notification if UserType is Invoice from PAYMENT

                // Perform the neccesary checks and COPY before making update                
                var tenantProfilebeforeUpdate =
                    selbeLixBillingRepository.GetTenantProfileByUserId(userId);
                var beforeUpdateTenantBasicProfile = new TenantBasicProfile();
                // The snapshot keeps the pre-update IsInvoiceManual value. The check below
                // compares against it after the repository has applied the update.
                DataMapper.Map(tenantProfilebeforeUpdate, beforeUpdateTenantBasicProfile);

                var tenantProfile =
                    selbeLixBillingRepository.UpdateTenantProfile(userId,
                        tenantBasicProfileIn, updatedBy);
                // Need to set Signup state accordingly
                var paymentRepository = (IPaymentRepository)selbeLixBillingRepository;
                // Fires only on a switch from non-manual to manual, so a profile that stays manual
                // is not emailed again. The email goes out before SaveChanges commits the new
                // state.
                if (tenantBasicProfileIn.IsInvoiceManual && !beforeUpdateTenantBasicProfile.IsInvoiceManual)
                {
                    tenantProfile.SignupState = TenantSignupStateEnum.SignupInvoice;
                    UserSignupNotificationHelper.SendPendingSignupRequestEmailNotification(tenantProfile.Id, selbeLixBillingRepository);
                }

                // This cannot fire together with the block above, because the two conditions need
                // opposite IsInvoiceManual values. A switch back to non-manual with a payment
                // profile already stored leaves the state as it was.
                if (paymentRepository.GetTenantPaymentProfileByBasicProfileId(tenantProfile.Id) == null &&
                    !tenantBasicProfileIn.IsInvoiceManual)
                {
                    tenantProfile.SignupState = TenantSignupStateEnum.SignupPayment;
                }

                // The field update and any signup-state change are committed together here.
                selbeLixBillingRepository.SaveChanges();
                return new TenantBasicProfile(tenantProfile);
            }
        }

        public CreateUserProfileOption GetCreateUserProfileOptions()
        {
            using (var selbeLixBillingRepository = _repositoryFactory.Create())
            {
                // Both option lists are read through the same repository before it is disposed.
                var currencyCodes = GetCurrencyCodeForUserProfile(selbeLixBillingRepository);
                var countryList = GetCountryList(selbeLixBillingRepository);
                return new CreateUserProfileOption
                {
                    Countries = countryList,
                    CurrencyCodes = currencyCodes
                };
            }
        }

        /// <summary>
        /// Method to add the known states to corresponding Countries(US, CA)
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        private IEnumerable<CountryOut> GetCountryList(ISelbeLixBillingRepository db)
        {
            // The countries are materialized first, and the CountryOut mapping runs in memory.
            var countryList = db.GetCountries().ToList().Select(c => new CountryOut(c)).ToList();
            foreach (var billingSateKvp in BillingStatesHelper.GetBillingStates())
            {
                // Every key in the billing states map must match a country code. First throws
                // InvalidOperationException when a key has no matching country.
                countryList.First(x => x.Code == billingSateKvp.Key).States = billingSateKvp.Value;
            }
            return countryList;
        }

        /// <summary>
        /// Method to get the currency codes for create user profile
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        private List<string> GetCurrencyCodeForUserProfile(ISelbeLixBillingRepository db)
        {
            return db.GetCurrencyCodeForUserProfile();
        }

        public UserProfileSettingsOut GetUserProfileSettings()
        {
            using (var selbeLixBillingRepository = _repositoryFactory.Create())
            {
                // The whole chain is built inside the using block, so the app settings are read
                // while the repository is open.
                return new UserProfileSettingsOut(
                    new UserProfileSettings(
                        new SettingsReader(selbeLixBillingRepository.GetAppSettings())));
            }
        }

        public async Task<UserProfileSettingsOut> UpdateUserProfileSettings(UserProfileSettingsOut userProfileSettingsIn, IApiOutputCache cacheProvider)
        {
            var groupService = new SettingsGroupService(_repositoryFactory, cacheProvider);
            // The handler is found by the type name of UserProfileSettings, qualified to avoid a
            // clash with other types of that name.
            var groupHandler = groupService.GetHandler(typeof(SelbeLix.Billing.AppSettings.Model.UserProfileSettings).Name);
            var settings = JsonConvert.SerializeObject(userProfileSettingsIn);
            // The serialized input is stored under the "UserProfile" group, and the cache provider
            // passed in goes to the group service.
            await groupHandler.Persist("UserProfile", settings);
            // The settings are re-read from storage, so the caller gets what was persisted rather
            // than an echo of its input.
            return GetUserProfileSettings();
        }

        public void SendSignupEmailNotification(long tenantProfileId)
        {
            using (var selbeLixBillingRepository = _repositoryFactory.Create())
            {
                // This uses its own short-lived repository, so it can also be called on its own
                // for a profile whose state was saved earlier.
                UserSignupNotificationHelper.SendSignupEmailNotification(tenantProfileId, selbeLixBillingRepository);
            }
            
        }
    }
}
