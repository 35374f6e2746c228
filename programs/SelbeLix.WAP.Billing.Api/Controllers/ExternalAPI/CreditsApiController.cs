/*
 * Credit endpoints backed by a UsageCreditsService, which is built once in the constructor from
 * the base controller's RepoFactory. Add, update and balance calls wrap the service in try/catch
 * and report the outcome through UserCreditsAPIResponse. The list calls return the service's
 * result directly. The admin and tenant credit controllers create this class themselves and call
 * its methods directly.
 */
using SelbeLix.Billing.WAP.Services.API;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Contracts.API;
using System;
using System.Collections.Generic;
using System.Web.Http;


namespace SelbeLix.WAP.Billing.Api.Controllers.ExternalAPI
{
    public class CreditsApiController : BillingCommonApiController
    {
        private UsageCreditsService _usageCreditsAPIService;

        public CreditsApiController()
        {
            Init();
        }

        void Init()
        {
            if (_usageCreditsAPIService != null) return;
            try
            {
                _usageCreditsAPIService = new UsageCreditsService(RepoFactory);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// CreditBalance is converted to decimal before the service call, so a value that cannot be
        /// converted is caught below and comes back as a failed response. Every credit added
        /// through this action passes the literal "Admin" as the last argument.
        /// </summary>
        [HttpPost, ActionName("AddUserCredits")]
        public UserCreditsAPIResponse AddUserCredits(UserCreditsInfo credit)
        {
            try
            {
                decimal balance = Convert.ToDecimal(credit.CreditBalance);
                _usageCreditsAPIService.AddUserCredit(credit.UserId, credit.ISOCurrencySymbol, balance, credit.IsLowCreditsCheckerEnabled, "Admin");

                return new UserCreditsAPIResponse() { IsSuccess = true };
            }
            catch (Exception ex)
            {
                Log.WriteError(this.GetType().Name, "CreditsApiController - Exception: " + ex.ToString());
                return new UserCreditsAPIResponse() { IsSuccess = false, Message = ex.Message, Exception = ex.ToString() };
            }
        }

        /// <summary>
        /// This follows the same steps as AddUserCredits but calls the service's update method. The
        /// conversion and the "Admin" argument are identical.
        /// </summary>
        [HttpPost, ActionName("UpdateUserCredits")]
        public UserCreditsAPIResponse UpdateUserCredits(UserCreditsInfo credit)
        {
            try
            {
                decimal balance = Convert.ToDecimal(credit.CreditBalance);
                _usageCreditsAPIService.UpdateUserCredits(credit.UserId, credit.ISOCurrencySymbol, balance, credit.IsLowCreditsCheckerEnabled, "Admin");
                return new UserCreditsAPIResponse() { IsSuccess = true };
            }
            catch (Exception ex)
            {
                Log.WriteError(this.GetType().Name, "CreditsApiController - Exception: " + ex.ToString());
                return new UserCreditsAPIResponse() { IsSuccess = false, Message = ex.Message, Exception = ex.ToString() };
            }
        }

        /// <summary>
        /// On success the balance is placed in Result. On failure only ex.Message is logged, while
        /// the response still carries the full exception text.
        /// </summary>
        [HttpGet, ActionName("CurrentBalance")]
        public UserCreditsAPIResponse GetCurrentBalance(string userId)
        {
            try
            {
                decimal currentBalance = _usageCreditsAPIService.GetCurrentBalance(userId);
                return new UserCreditsAPIResponse() { IsSuccess = true, Result = currentBalance };
            }
            catch (Exception ex)
            {
                Log.WriteError(this.GetType().Name, "CreditsApiController - Exception: " + ex.Message);
                return new UserCreditsAPIResponse() { IsSuccess = false, Message = ex.Message, Exception = ex.ToString() };
            }
        }

        /// <summary>
        /// None of the three list actions has a try/catch. A service exception therefore goes to
        /// the Web API pipeline instead of becoming a response object.
        /// </summary>
        [HttpGet, ActionName("ListUserCredits")]
        public List<UserCreditsInfo> ListUserCredits()
        {
            return _usageCreditsAPIService.ListUserCredits();
        }

        /// <summary>
        /// The service's dictionary is returned as is, keyed by string with a list of strings per
        /// key.
        /// </summary>
        [HttpGet, ActionName("ListUserIds")]
        public Dictionary<string, List<String>> ListUserIds()
        {
            return _usageCreditsAPIService.ListUserIds();
        }
        [HttpGet, ActionName("ListEligibileUsersForAddingCredits")]
        public Dictionary<string, List<String>> ListEligibileUsersForAddingCredits()
        {
            return _usageCreditsAPIService.ListEligibileUsersForAddingCredits();
        }
    }
}
