/*
 * Reads, adds, deletes and updates billing events and deployment triggers through one billing
 * database context. The constructor casts the injected repository to that context, and every
 * method then works on it. Lookups by id return null when nothing matches. Delete and update use
 * Single, so they throw when no row or more than one row has the id. No method here saves the
 * context itself.
 */
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using System.Linq;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Repositories
{
    public class BillingEventsRepository
    {
        private readonly BillingDbContext _context;

        public BillingEventsRepository(SelbeLix.WAP.Billing.Common.ISelbeLixBillingRepository db)
        {
            // The cast throws InvalidCastException when the supplied repository is not a
            // BillingDbContext.
            _context = (BillingDbContext)db;
        }

        #region Billing events

        public IBillingEventData GetEventById(long eventId)
        {
            return _context.BillingEvents.FirstOrDefault(x => x.EventId == eventId);
        }

        /// <summary>
        /// Returns a subset of billing events from the repository, filtered by the given query
        /// </summary>
        /// <param name="query">Filtering query</param>
        /// <returns>List of billing events</returns>
        public IQueryable<IBillingEventData> GetEvents(System.Linq.Expressions.Expression<System.Func<IBillingEventData, bool>> query = null)
        {
            // This only composes the query, and it runs when the caller enumerates the result. A
            // null filter returns every event.
            IQueryable<IBillingEventData> events = _context.BillingEvents.AsQueryable();
            if (query != null)
                events = events.Where(query);
            return events;
        }

        public IBillingEventData AddBillingEvent(IBillingEventData input)
        {
            // The input is copied into a new BillingEventData. The returned object is that new
            // entity, not the caller's input.
            var eventData = new BillingEventData(input);
            return _context.BillingEvents.Add(eventData);
        }

        public void DeleteBillingEvent(long eventId)
        {
            var eventData = _context.BillingEvents.Single(x => x.EventId == eventId);
            _context.BillingEvents.Remove(eventData);
        }

        /// <summary>
        /// Updates an existing billing event status to Processed
        /// </summary>
        /// <param name="eventId">Billing eventId</param>
        /// <param name="source">Source of update</param>
        /// <param name="notes">Optional string value that can be used to provide additional information</param>
        public void UpdateEventAsProcessed(long eventId, string source, string notes = null)
        {
            var eventData = _context.BillingEvents.Single(x => x.EventId == eventId);
            // Status, UTC time, source and notes are set together. Notes is overwritten even when
            // null, which clears any earlier text.
            eventData.Status = BillingEventStatus.Processed;
            eventData.ProcessedTime = System.DateTime.UtcNow;
            eventData.ProcessedBy = source;
            eventData.Notes = notes;
        }

        #endregion

        #region Deployment triggers

        public IDeploymentTriggerData GetDeploymentTriggerById(long triggerId)
        {
            return _context.DeploymentTriggers.FirstOrDefault(x => x.Id == triggerId);
        }

        public IQueryable<IDeploymentTriggerData> GetDeploymentTriggers(System.Linq.Expressions.Expression<System.Func<IDeploymentTriggerData, bool>> query = null)
        {
            // This is composed the same way as GetEvents: execution is deferred, and a null filter
            // returns all triggers.
            IQueryable<IDeploymentTriggerData> events = _context.DeploymentTriggers.AsQueryable();
            if (query != null)
                events = events.Where(query);
            return events;
        }

        public IDeploymentTriggerData AddDeploymentTrigger(IDeploymentTriggerData input)
        {
            var triggerData = new DeploymentTriggerData(input);
            return _context.DeploymentTriggers.Add(triggerData);
        }

        public void DeleteTrigger(long triggerId)
        {
            // Single throws when no trigger or more than one trigger has this id.
            var eventData = _context.DeploymentTriggers.Single(x => x.Id == triggerId);
            _context.DeploymentTriggers.Remove(eventData);
        }

        #endregion
    }
}
