/*
 * Manages user credit balances through the billing repository. Every method creates its own
 * repository from the factory and disposes it before returning. The two write methods run the
 * repository call, SaveChanges and Commit inside one transaction; on any error they log, roll back
 * and rethrow, so the caller still sees the failure. The read methods make a single repository
 * call without a transaction.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.Billing.WAP.Services.API
{
    public class UsageCreditsService
    {
        #region Private Fields

        private readonly ISelbeLixBillingRepositoryFactory _factory;

        #endregion

        #region Constructor

        public UsageCreditsService(ISelbeLixBillingRepositoryFactory _factory)
        {
            // The parameter shares the field's name, so this. is needed to assign the field rather
            // than the parameter itself.
            this._factory = _factory;
        }

        #endregion

        #region Public Methods

        public void AddUserCredit(string userId, string isoCurrencySymbol, decimal money,bool isLowCreditsCheckerEnabled,string initiatedBy)
        {
            using (var repo = _factory.Create())
            {
                using (DbContextTransaction transaction = repo.BeginTransaction())
                {
                    try
                    {
                        repo.AddUserCredit(userId, isoCurrencySymbol, money, isLowCreditsCheckerEnabled, initiatedBy);
                        // Changes must be saved before Commit so they are written inside the
                        // transaction; without SaveChanges nothing would be sent to the database.
                        repo.SaveChanges();

                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {

                        Log.WriteError(
                            this.GetType().Name,
                            "UsageCreditsService - Exception: " + ex);

                        transaction.Rollback();
                        // The bare throw rethrows the same exception with its original stack trace
                        // after the rollback.
                        throw;
                    }
                }
            }
        }

        public void UpdateUserCredits(string userId, string isoCurrencySymbol, decimal creditValue, bool isLowCreditsCheckerEnabled, string initiatedBy)
        {
            using (var repo = _factory.Create())
            {
                using (DbContextTransaction transaction = repo.BeginTransaction())
                {
                    try
                    {
                        // Same transaction pattern as AddUserCredit; only the repository method
                        // that runs differs.
                        repo.UpdateUserCredits(userId, isoCurrencySymbol, creditValue, isLowCreditsCheckerEnabled, initiatedBy);
                        repo.SaveChanges();

                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {

                        Log.WriteError(
                            this.GetType().Name,
                            "UsageCreditsService - Exception: " + ex);
                        
                        transaction.Rollback();
                        throw;
                    }
                }
            }
        }

        public decimal GetCurrentBalance(string userId)
        {
            using (var repo = _factory.Create())
            {
                return repo.GetCurrentBalance(userId);
            }
        }

        public List<UserCreditsInfo> ListUserCredits()
        {
            using (var repo = _factory.Create())
            {
                return repo.ListUserCredits();
            }
        }

        public Dictionary<string, List<string>> ListUserIds()
        {
            using (var repo = _factory.Create())
            {
                return repo.ListUserIds();
            }
        }

        public Dictionary<string, List<string>> ListEligibileUsersForAddingCredits()
        {
            using (var repo = _factory.Create())
            {
                return repo.ListEligibileUsersForAddingCredits();
            }
        }

        #endregion
    }
}
