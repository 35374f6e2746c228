using System;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Persistence.Sql;

namespace SelbeLix.WAP.Billing.UsageAggregator.InvoiceGeneration
{
    /// <summary>
    /// What is read before an invoice is built: the subscription and its plan pricing profile.
    /// </summary>
    class InitialDetailsBeforeTx
    {
        public bool IsValidationSuccess { get; set; }
        public ISubscriptionData Subscription { get; set; }
        public IPricingProfileData PlanPricing { get; set; }
    }

    /// <summary>
    /// Generates one subscription's invoice for a month: reads the initial details, asks the
    /// generator whether an invoice is due, builds it and saves it with its status.
    /// </summary>
    abstract class AbstractInvoiceGenerator : IInvoiceGenerator
    {
        protected abstract bool ShouldGenerate(DateTime monthToProcess, string subscriptionId, InitialDetailsBeforeTx initialDetails, ISelbeLixBillingRepository db);

        protected abstract BillingInvoiceData GenerateInvoiceForMonthWithinTx(DateTime monthToProcess, InitialDetailsBeforeTx initialDetails, ISelbeLixBillingRepository db);

        public void GenerateInvoiceForMonth(DateTime monthToProcess, ISubscriptionData subscription, IPricingProfileData pricingProfile, ISelbeLixBillingRepository db, IAgentManager agentManager, IStateManager stateManager)
        {
            InitialDetailsBeforeTx initialDetails = InvoiceGenerationHelper.FetchInitialDetails(monthToProcess, subscription, pricingProfile, db);
            if (!initialDetails.IsValidationSuccess || initialDetails.PlanPricing == null)
            {
                Log.WriteWarning("InvoiceGenerator", string.Format("No plan pricing profile for subscription '{0}'; no invoice for {1:yyyy-MM}.", subscription.SubscriptionId, monthToProcess));
                return;
            }
            if (!ShouldGenerate(monthToProcess, subscription.SubscriptionId, initialDetails, db))
            {
                return;
            }
            BillingInvoiceData invoiceData = GenerateInvoiceForMonthWithinTx(monthToProcess, initialDetails, db);
            InvoiceGenerationHelper.ValidateAndSaveGeneratedInvoice(invoiceData, db);
        }
    }
}
