/*
 * Declares the contract for generating one subscription's invoice for a given month, using its
 * pricing profile, an open repository, an agent manager and a state manager passed in by the
 * caller.
 */
using System;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.Common.Exceptions;
using SelbeLix.Billing;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;
using SelbeLix.WAP.Billing.Common.Agent;

namespace SelbeLix.WAP.Billing.UsageAggregator.InvoiceGeneration
{
	internal interface IInvoiceGenerator
	{
		void GenerateInvoiceForMonth(DateTime monthToProcess, ISubscriptionData subscription, IPricingProfileData pricingProfile, ISelbeLixBillingRepository db, IAgentManager agentManager, IStateManager stateManager);
	}
}
