/*
 * Exposes the billing context's resource credit definitions and allocations as queryable sets, and
 * adds definitions, allocations and operations to it. Both query methods start from the full set
 * and narrow it with the caller's expression only when one is given. The result stays deferred
 * until it is enumerated. The add methods only stage entities on the context, and nothing here
 * saves changes, so callers sharing the same context must commit it themselves.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Repositories
{
    public class ResourceCreditsRepository
    {
        private readonly BillingDbContext _context;

        /// <summary>
        /// The argument must be the concrete BillingDbContext; any other ISelbeLixBillingRepository
        /// implementation, or null, is rejected with ArgumentNullException.
        /// </summary>
        public ResourceCreditsRepository(ISelbeLixBillingRepository context)
        {
            _context = context as BillingDbContext;

            if (_context == null)
            {
                throw new ArgumentNullException("context");
            }
        }

        /// <summary>
        /// A null filter returns every definition; the filter parameter has no default here, unlike
        /// GetResourceCreditAllocations, so callers must pass null explicitly.
        /// </summary>
        public IQueryable<IResourceCreditDefinition> GetResourceCreditDefinitions(Expression<Func<IResourceCreditDefinition,bool>> filter)
        {
            var resourceCreditDefinitions = _context.ResourceCreditDefinitions.AsQueryable<IResourceCreditDefinition>();
            if (filter != null)
            {
                // Where is applied on the IQueryable, so the expression joins the deferred query
                // instead of being run in memory.
                resourceCreditDefinitions = resourceCreditDefinitions.Where(filter).AsQueryable();
            }

            return resourceCreditDefinitions;
        }

        public IQueryable<IResourceCreditAllocation> GetResourceCreditAllocations(Expression<Func<IResourceCreditAllocation, bool>> filter = null)
        {
            var resourceCreditAllocations = _context.ResourceCreditAllocations.AsQueryable<IResourceCreditAllocation>();
            if (filter != null)
            {
                resourceCreditAllocations = resourceCreditAllocations.Where(filter).AsQueryable();
            }

            return resourceCreditAllocations;
        }

        public IResourceCreditDefinition AddResourceCreditDefinition(Common.Contracts.IResourceCreditDefinition resourceCreditDef)
        {
            // The set holds the data type, so the incoming contract is passed to the
            // ResourceCreditDefinitionData constructor before it is added.
            var resourceCreditDefinitionData = new ResourceCreditDefinitionData(resourceCreditDef);
            // Returns what the set's Add returns, typed as the contract interface.
            return _context.ResourceCreditDefinitions.Add(resourceCreditDefinitionData);
        }

        /// <summary>
        /// Unlike definitions, allocations and operations must already be the concrete data types
        /// and are added as given.
        /// </summary>
        public IResourceCreditAllocation AddResourceCreditAllocation(Data.ResourceCreditAllocationData resourceCreditAllocation)
        {
            return _context.ResourceCreditAllocations.Add(resourceCreditAllocation);
        }

        public IResourceCreditOperation AddResourceCreditOperation(Data.ResourceCreditOperationData resourceCreditOperation)
        {
            return _context.ResourceCreditOperations.Add(resourceCreditOperation);
        }
    }
}
