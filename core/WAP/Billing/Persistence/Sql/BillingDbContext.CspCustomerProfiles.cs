using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using SelbeLix.Billing;
using SelbeLix.Csp.Common.Models;
using SelbeLix.Csp.Persistence.Sql;
using SelbeLix.Csp.Persistence.Sql.Data;
using SelbeLix.Infra.Operations.Persistence.Sql;
using SelbeLix.Payment.Persistence.Sql;
using SelbeLix.Payment.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Contracts.Repository;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using Data = SelbeLix.WAP.Billing.Persistence.Sql.Data;

namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    /// <summary>
    /// Database Context that encapsulates all records
    /// </summary>
    public partial class BillingDbContext
    {
        /// <summary>
        /// Get currency list for each user which has a subscription
        /// </summary>
        /// <param name="activeUserIdList"> List of userId</param>
        /// <param name="deletedUserIdList"> List of userIds to show with suffix " (Inactive/Deleted)"</param>
        /// <returns> Userid<=>Currency List mapping </returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope",
            Justification = "Reviewed.")]
        public Dictionary<string, List<string>> GetCurrencyListForUsers(List<string> activeUserIdList,
            List<string> deletedUserIdList = null)
        {
            // Keys are the user id, or the id plus deletedUserNameSuffix for a deleted user.
            // Values are the distinct currency symbols upper-cased, for example "usd" and "USD"
            // both become "USD".
            var userIdCurrencyListDictionary = new Dictionary<string, List<string>>();

            if (deletedUserIdList != null && deletedUserIdList.Count > 0)
            {
                // This mutates the caller's activeUserIdList: the deleted ids are appended to it
                // and stay there after the method returns. Passing the same list twice would add
                // them again.
                activeUserIdList.AddRange(deletedUserIdList);
            }

            // Each user runs a separate database query, so the number of round trips grows with
            // the list length. A user with no subscriptions still gets an entry with an empty
            // list.
            foreach (string userId in activeUserIdList)
            {
                // Distinct runs in the query before upper-casing, so symbols that differ only in
                // case come back as two entries in the returned list.
                List<string> currencyList = Subscriptions.Where(s => s.AdminId == userId)
                    .Select(s => s.PricingProfile.ISOCurrencySymbol)
                    .Distinct().ToList();
                // A user id in both lists gets the suffix on every pass, because the deleted-list
                // check wins whatever list the id came from.
                string userNameToShow = userId;
                // Username which has been deleted would have the suffix " (Inactive/Deleted)"
                if (deletedUserIdList != null && deletedUserIdList.Contains(userId))
                {
                    userNameToShow += deletedUserNameSuffix;
                }

                // The first entry for a key is kept and later duplicates are skipped, so a
                // repeated user id does not throw from Dictionary.Add.
                if (!userIdCurrencyListDictionary.ContainsKey(userNameToShow))
                {
                    userIdCurrencyListDictionary.Add(userNameToShow, currencyList.ConvertAll(c => c.ToUpper()));
                }
            }

            return userIdCurrencyListDictionary;
        }

        /// <summary>
        /// Get list of user credits which are exceeding the threshold defined
        /// </summary>
        /// <param name="time">User credits get updated only once a day. Specify the date based on this limitation.</param>
        /// <param name="alertRuleId">User credits are exceeding the threshold defined by this rule</param>
        /// <returns>List of user credits </returns>
        public List<IUserCreditsData> GetUserCreditsNotNotifiedFor(DateTime time, long alertRuleId)
        {
            // A credit qualifies only if it was last notified for a different rule and either was
            // never notified or was notified before the given time. Credits already notified for
            // this rule are never returned again, whatever their time.
            return
                UserCredits.Where(
                    uc => uc.LastNotifiedAlertRuleId != alertRuleId && (uc.LastNotifiedTime == null || uc.LastNotifiedTime < time))
                    .AsEnumerable()
                    .Select(u => u as IUserCreditsData)
                    .ToList();
        }

        /// <summary>
        /// Get user credit for a given user
        /// </summary>
        /// <param name="userId">Id of the user whose credits need to be fetched</param>
        /// <param name="isoCurrencySymbol">iso Currency Symbol in which the user credits are stored</param>
        /// <returns>User Credits saved for this user</returns>
        internal UserCreditsData GetUserCreditForUser(string userId, string isoCurrencySymbol = null)
        {
            // When isoCurrencySymbol is left as null, Entity Framework turns the comparison into
            // an IS NULL test, so only rows with no currency match.
            UserCreditsData userCreditsData =
                UserCredits.FirstOrDefault(x => x.UserId == userId && x.ISOCurrencySymbol == isoCurrencySymbol);
            return userCreditsData;
        }

        public virtual DbSet<PartnerData> Partners { get; set; }
        public virtual DbSet<PartnerConfigurationData> PartnerConfigurations { get; set; }

        /// <summary>
        /// Add new customer profile entry in customer profile table
        /// </summary>
        /// <param name="customerData">Csp Customer Data</param>
        /// <param name="subscriptionId">Subscription Id</param>
        /// <param name="wapUserId">Wap User Id</param>
        /// <param name="status">Status</param>
        /// <param name="signupState">Signup State</param>
        public void AddCspCustomerProfile(CspCustomerOut customerData, string subscriptionId, string wapUserId, string status,
            TenantSignupStateEnum signupState)
        {
            // One UtcNow value is used for CreatedTime, so the whole row carries a single
            // timestamp. The row is only added to the context; nothing is written until
            // SaveChanges runs.
            var currentTime = DateTime.UtcNow;

            // Nested profiles are read with no null checks. A missing CompanyProfile,
            // BillingProfile or DefaultAddress throws NullReferenceException before anything is
            // added.
            CustomerProfile.Add(new CustomerProfileData
            {
                SubscriptionId = subscriptionId,
                CustomerId = customerData.Id,
                WapUserId = wapUserId,
                Domain = customerData.CompanyProfile.Domain,
                FirstName = customerData.BillingProfile.FirstName,
                LastName = customerData.BillingProfile.LastName,
                CompanyName = customerData.BillingProfile.CompanyName,
                EmailId = customerData.BillingProfile.Email,
                TenantId = customerData.CompanyProfile.TenantId,
                AddressLine1 = customerData.BillingProfile.DefaultAddress.AddressLine1,
                AddressLine2 = customerData.BillingProfile.DefaultAddress.AddressLine2,
                City = customerData.BillingProfile.DefaultAddress.City,
                Region = customerData.BillingProfile.DefaultAddress.Region,
                State = customerData.BillingProfile.DefaultAddress.State,
                PostalCode = customerData.BillingProfile.DefaultAddress.PostalCode,
                Country = customerData.BillingProfile.DefaultAddress.Country,
                PhoneNumber = customerData.BillingProfile.DefaultAddress.PhoneNumber,
                Language = customerData.BillingProfile.Language,
                Culture = customerData.BillingProfile.Culture,
                CreatedTime = currentTime,
                Status = status,
                SignupState = signupState
            });
        }

        /// <summary>
        /// Approve customer profile.
        /// </summary>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="customerId">The customer tenant id.</param>
        /// <param name="status">The status.</param>
        public void ApproveCustomerProfile(string subscriptionId, string customerId, string status)
        {
            // The status argument is never stored. Approval only sets SignupState and UpdatedTime.
            var currentTime = DateTime.UtcNow;
            CustomerProfileData customer =
                CustomerProfile.FirstOrDefault(
                    cp => cp.SubscriptionId == subscriptionId && cp.CustomerId == customerId);
            // An unknown subscription and customer pair does nothing and raises no error, so
            // callers cannot tell a miss from a success.
            if (customer != null)
            {
                customer.SignupState = TenantSignupStateEnum.QuickVerificationApproved;
                customer.UpdatedTime = currentTime;
            }
        }

        /// <summary>
        /// Reject customer profile.
        /// </summary>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="customerTenantId">The customer tenant id.</param>
        public void RejectCustomerProfile(string subscriptionId, string customerTenantId)
        {
            // This mirrors ApproveCustomerProfile but sets the failed state. A missing row is
            // again ignored with no error.
            var currentTime = DateTime.UtcNow;
            CustomerProfileData customer = CustomerProfile.FirstOrDefault(cp => cp.SubscriptionId == subscriptionId && cp.CustomerId == customerTenantId);
            if (customer != null)
            {
                customer.SignupState = TenantSignupStateEnum.QuickVerificationFailed;
                customer.UpdatedTime = currentTime;
            }
        }

        /// <summary>
        /// Deletes customer profile
        /// </summary>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="customerTenantId">The customer tenant id.</param>
        public void DeleteCustomerProfileRequest(string subscriptionId, string customerTenantId)
        {
            // This is a hard delete that removes the row, unlike MarkCustomerProfileAsDeleted,
            // which only sets IsDeleted. It takes effect on SaveChanges.
            var customer = CustomerProfile.FirstOrDefault(cp => cp.SubscriptionId == subscriptionId && cp.CustomerId == customerTenantId);
            if (customer != null)
            {
                CustomerProfile.Remove(customer);
            }
        }

        /// <summary>
        /// Get user profile for a customer, using subscription id and user id.
        /// </summary>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="customerId">The user id.</param>
        /// <returns>The customer profile out.</returns>
        public CspCustomerProfileOut GetCustomerProfile(string subscriptionId, string customerId)
        {
            // SingleOrDefault throws if more than one row matches. With no match, a null source is
            // passed to DataMapper.Map.
            var linkedCustomerProfile =
                CustomerProfile.SingleOrDefault(
                    cp => cp.SubscriptionId == subscriptionId && cp.CustomerId == customerId);
            var customerProfileOut = new CspCustomerProfileOut();
            DataMapper.Map(linkedCustomerProfile, customerProfileOut);
            return customerProfileOut;
        }

        /// <summary>
        /// Get all customer profiles.
        /// </summary>
        /// <returns>Returns all customer profiles.</returns>
        public async Task<List<CspCustomerProfileOut>> GetCustomerProfiles()
        {
            // Soft-deleted profiles are included here, unlike GetCustomersForsubscription, which
            // filters them out.
            var linkedCustomerProfiles = await CustomerProfile.ToListAsync();
            var customerProfileOutList = new List<CspCustomerProfileOut>();
            foreach(var customerProfile in linkedCustomerProfiles)
            {
                var customerProfileOut = new CspCustomerProfileOut();
                DataMapper.Map(customerProfile, customerProfileOut);
                customerProfileOutList.Add(customerProfileOut);
            }
            return customerProfileOutList;
        }

        /// <summary>
        /// Get customer profiles for a subscription.
        /// </summary>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <returns>returns Customer profiles</returns>
        public List<CspCustomerProfileOut> GetCustomersForsubscription(string subscriptionId)
        {
            // Rows with IsDeleted set are left out, so soft-deleted customers do not appear.
            var linkedCustomerProfiles = CustomerProfile.Where(cp => cp.SubscriptionId == subscriptionId && !cp.IsDeleted).ToList();
            var customerProfileOutList =new List<CspCustomerProfileOut>();
            foreach (var linkedCustomerProfile in linkedCustomerProfiles)
            {
                CspCustomerProfileOut customerProfileOut = new CspCustomerProfileOut();
                DataMapper.Map(linkedCustomerProfile, customerProfileOut);
                customerProfileOutList.Add(customerProfileOut);
            }
            return customerProfileOutList;
        }

        /// <summary>
        /// Returns complete data of all the customer profiles
        /// </summary>
        /// <returns>data</returns>
        public List<CustomerProfileData> GetAllCustomerProfiles()
        {
            // This returns the tracked entities themselves, not mapped copies. Changes a caller
            // makes to them are saved on the next SaveChanges.
            var linkedCustomerProfiles = CustomerProfile.ToList();

            return linkedCustomerProfiles;
        }

        /// <summary>
        /// Does Customer Profile exist For Subscription.
        /// </summary>
        /// <param name="customerProfileId">The customerProfileId tenant id.</param>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <returns>The customer profile out.</returns>
        public bool DoesCustomerProfileExistForSubscription(string customerProfileId,string subscriptionId)
        {
            // Soft-deleted rows still count, so this returns true for a profile marked deleted.
            return CustomerProfile.Any(cp => cp.CustomerId == customerProfileId && cp.SubscriptionId == subscriptionId);
        }

        /// <summary>
        /// Get Customer Domain.
        /// </summary>
        /// <param name="customerProfileId">The customerProfileId tenant id.</param>
        /// <returns>The customer profile out.</returns>
        public string GetCustomerDomain(string customerProfileId)
        {
            // If no profile has this customer id, FirstOrDefault returns null and reading Domain
            // throws NullReferenceException.
            return CustomerProfile.FirstOrDefault(cp => cp.CustomerId == customerProfileId).Domain;
        }

        /// <summary>
        /// Gets the customer profiles of User.
        /// </summary>
        /// <param name="wapUserId">The Wap user id.</param>
        /// <returns>returns the List of Cust Profiles</returns>
        public List<CspCustomerProfileOut> GetCspCustomerProfilesOfUser(string wapUserId)
        {
            // Both deleted and active profiles of the user are returned.
            var linkedCustomerProfiles = CustomerProfile.Where(cp => cp.WapUserId == wapUserId).ToList();
            var customerProfileList = new List<CspCustomerProfileOut>();

            foreach (var linkedCustomerProfile in linkedCustomerProfiles)
            {
                var customerProfileOut = new CspCustomerProfileOut();
                DataMapper.Map(linkedCustomerProfile, customerProfileOut);
                customerProfileList.Add(customerProfileOut);
            }
            return customerProfileList;
        }

        /// <summary>
        /// Gets the customer profile for subscription.
        /// </summary>
        /// <param name="wapUserId">The Wap user id.</param>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <returns>returns the Cust Profile</returns>
        public CspCustomerProfileOut GetCspCustomerProfileForSubscription(string wapUserId, string subscriptionId)
        {
            // SingleOrDefault throws if the user has more than one profile under the subscription.
            var linkedCustomerProfile = CustomerProfile.SingleOrDefault(cp => cp.WapUserId == wapUserId && cp.SubscriptionId == subscriptionId);
            var customerProfile = new CspCustomerProfileOut();
            DataMapper.Map(linkedCustomerProfile, customerProfile);
            return customerProfile;
        }

        /// <summary>
        /// Returns true if customer profile exists for the user.
        /// </summary>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="userId">The wap user id.</param>
        /// <returns>Returns true if customer profile exists for the user.</returns>
        public bool HasCustomerProfile(string subscriptionId, string userId)
        {
            // Two separate queries are run. Either one is enough: the user created any live
            // profile anywhere, or the subscription owns any live profile.
            bool isCreator = CustomerProfile.Any(cp => cp.WapUserId == userId && !cp.IsDeleted);
            bool isReseller = CustomerProfile.Any(cp => cp.SubscriptionId == subscriptionId && !cp.IsDeleted);
            //If any one of isCreator, isReseller is true, return true.
            if (isCreator || isReseller) return true;
            return false;
        }

        /// <summary>
        /// Determines whether [is user allowed to delete customer profile] [the specified subscription id].
        /// </summary>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="userId">The wap user id.</param>
        /// <returns>
        /// Returns true if user is allowed to delete customer profile. Reseller Id and Customer profile WAP User id are verified to allow user to delete Customer profile.
        /// </returns>
        public bool IsUserAllowedToDeleteCustomerProfile(string subscriptionId, string userId)
        {
            // Soft-deleted rows still satisfy this check.
            return CustomerProfile.Any(cp => cp.SubscriptionId == subscriptionId && cp.WapUserId == userId);
        }

        /// <summary>
        /// Marks the customer profile as deleted.
        /// </summary>
        /// <param name="customerTenantId">The customer tenant id.</param>
        public void MarkCustomerProfileAsDeleted(string customerTenantId)
        {
            // Only the first row with this customer id is marked, even if the customer appears
            // under several subscriptions.
            var customer = CustomerProfile.FirstOrDefault(cp => cp.CustomerId == customerTenantId);
            if (customer != null)
            {
                customer.IsDeleted = true;
                customer.DeletedTime = DateTime.UtcNow;
            } 
        }

        /// <summary>
        /// The WAP subscription that the CSP customer's (not deleted) profile belongs to; null when
        /// there is none.
        /// </summary>
        public string GetWapSubscriptionIdForCustomer(string customerTenantId)
        {
            return CustomerProfile.Where(cp => cp.CustomerId == customerTenantId && !cp.IsDeleted)
                .Select(cp => cp.SubscriptionId).FirstOrDefault();
        }

        /// <summary>
        /// Adds or updates customer subscriptions to LicensePurchaseLog.
        /// </summary>
        /// <param name="customerSubscriptionsList">The customer subscriptions list.</param>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="customerTenantId">The customer tenant id.</param>
        /// <param name="wapUserId">The user id.</param>
        public void AddOrUpdateCustomerSubscriptionsInLicenseLog(List<CspSubscriptionOut> customerSubscriptionsList,string subscriptionId, string customerTenantId, string wapUserId)
        {
            var currentTime = DateTime.UtcNow;

            // These two lists are matched independently with Contains, so a row passes when its
            // OfferId appears anywhere in the offer list and its CspSubscriptionId appears
            // anywhere in the id list. The pair does not have to come from the same item. Both
            // lists become SQL IN clauses.
            var offerIdList = _getOfferIdList(customerSubscriptionsList);
            var cspSubIdList = _getCspSubIdList(customerSubscriptionsList);

            var existingData = LicensePurchaseLog.Where(l => l.SubscriptionId == subscriptionId
                                                                           && l.CustomerTenantId == customerTenantId
                                                                           && offerIdList.Contains(l.OfferId) && cspSubIdList.Contains(l.CspSubscriptionId));
            // existingData is a deferred query, so this check runs it once and the update loop
            // then runs it again.
            if (!existingData.IsNullOrEmpty())
            {
                // Matching rows are closed by setting LicenseEndTime even when they are already
                // closed. Then every incoming subscription gets a new row, so the log keeps one
                // closed row and one open row per match.
                UpdateCustomerSubscriptionInLicenseLog(currentTime, existingData); 
            }
            
            // New rows take currentTime as their start time, not the subscription's CreationDate
            // as in the agent variant.
            AddCustomerSubscriptionsInLicenselog(customerSubscriptionsList, subscriptionId, customerTenantId, wapUserId, currentTime);
        }

        /// <summary>
        /// Gets the offer id list.
        /// </summary>
        /// <param name="customerSubscriptionsList">The customer subscriptions list.</param>
        /// <returns></returns>
        private List<string> _getOfferIdList(List<CspSubscriptionOut> customerSubscriptionsList)
        {
            return customerSubscriptionsList.Select(c => c.OfferId).ToList();
        }

        /// <summary>
        /// Gets the CSP subscription id list.
        /// </summary>
        /// <param name="customerSubscriptionsList">The customer subscriptions list.</param>
        /// <returns></returns>
        private List<string> _getCspSubIdList(List<CspSubscriptionOut> customerSubscriptionsList)
        {
            return customerSubscriptionsList.Select(c => c.Id).ToList();
        }


        /// <summary>
        /// Updates the customer subscription in license log.
        /// </summary>
        /// <param name="currentTime">The current time.</param>
        /// <param name="existingData">The existing data.</param>
        private static void UpdateCustomerSubscriptionInLicenseLog(DateTime currentTime, IQueryable<LicensePurchaseLogData> existingData)
        {
            // Enumerating the IQueryable runs the query, and the changes are tracked. They are
            // saved only on SaveChanges.
            foreach (var existingCustomerData in existingData)
            {
                existingCustomerData.LicenseEndTime = currentTime;
                // Every closed row is stamped "Admin" as the updater, whichever path called this.
                existingCustomerData.UpdatedByUser = "Admin";
            }
        }

        /// <summary>
        /// Updates the license log.
        /// </summary>
        /// <param name="customerId">The customer id.</param>
        public void UpdateLicenseLog(string customerId)
        {
            var currentTime = DateTime.UtcNow;

            // Only open rows are closed, so calling this again does not move existing end times.
            var existingData = LicensePurchaseLog.Where(l => l.CustomerTenantId == customerId
                                                                           && l.LicenseEndTime == null);
            UpdateCustomerSubscriptionInLicenseLog(currentTime, existingData);
        }

        /// <summary>
        /// Per subscription: if the quantity changed, the open row is closed and a new row is added
        /// with the new quantity. If no row exists at all, one is added. If the quantity is
        /// unchanged, or only closed rows with a different quantity exist, nothing is written.
        /// </summary>
        public void AddOrUpdateCustomerSubscriptionsInLicenseLogByAgent(List<CspSubscriptionOut> customerSubscriptionsList, string subscriptionId, string customerTenantId, string wapUserId)
        {
            foreach (var customerSubscription in customerSubscriptionsList)
            {
                DateTime subscriptionStartDateTime = customerSubscription.CreationDate;
                // Add-on subscriptions are logged under their parent's id, so a parent and its
                // add-ons with the same offer share matching rows.
                var cspSubscriptionId = !customerSubscription.ParentSubscriptionId.IsNullOrEmpty()
                            ? customerSubscription.ParentSubscriptionId
                            : customerSubscription.Id;
                var findExistingData = LicensePurchaseLog.Where(l => l.SubscriptionId == subscriptionId
                                     && l.CustomerTenantId == customerTenantId && l.OfferId == customerSubscription.OfferId && l.CspSubscriptionId == cspSubscriptionId);
                // Each Count call below runs a separate SQL query against the deferred queries.
                var existingDataWithQuantityChange = findExistingData.Where(x => x.Quantity != customerSubscription.Quantity && x.LicenseEndTime == null);
                if (existingDataWithQuantityChange != null && existingDataWithQuantityChange.Count() > 0)
                {
                    UpdateCustomerSubscriptionInLicenseLog(DateTime.UtcNow, existingDataWithQuantityChange); // Updating existing records in DB with quantity change.
                    AddLicensePurchaseLogData(subscriptionId, customerTenantId, wapUserId, subscriptionStartDateTime, customerSubscription);// adding the new subscription to log with the latest quantity.
                }
                else if (findExistingData != null && findExistingData.Count() <= 0)
                {
                    // If the quantity in the subscription has not changed then insert the data with the available quantity.
                    AddLicensePurchaseLogData(subscriptionId, customerTenantId, wapUserId, subscriptionStartDateTime, customerSubscription); // adding the new subscription. The insert can happen only when no matching record exists.
                }
            }
        }

        /// <summary>
        /// Adds the customer subscriptions in license log.
        /// </summary>
        /// <param name="customerSubscriptionsList">The customer subscriptions list.</param>
        /// <param name="subscriptionId">The subscriptionId.</param>
        /// <param name="customerTenantId">The customer tenant id.</param>
        /// <param name="wapUserId">The user id.</param>
        /// <param name="currentTime">The current time.</param>
        private void AddCustomerSubscriptionsInLicenselog(List<CspSubscriptionOut> customerSubscriptionsList, string subscriptionId,
            string customerTenantId, string wapUserId, DateTime currentTime)
        {
            // Each subscription is logged under its own Id, whereas the agent path uses
            // ParentSubscriptionId when it is present.
            foreach (var customerSubscription in customerSubscriptionsList)
            {
                AddLicensePurchaseLogData(subscriptionId, customerTenantId, wapUserId, currentTime, customerSubscription);
            }
        }
    }
}
