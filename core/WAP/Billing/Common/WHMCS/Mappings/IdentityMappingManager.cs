/*
 * Stores and looks up identity mappings through an Entity Framework context named after the
 * manager class. All mapping subclasses share one Identities set, but each is mapped with its
 * inherited properties to its own table, so every query narrows the set with OfType. Each public
 * method creates a new context and disposes it before returning, so returned mappings are detached
 * and no state is kept between calls.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace SelbeLix.WAP.Billing.Common.WHMCS.Mappings
{
    public class IdentityMappingManager
    {
        internal class MappingDbContext : DbContext
        {
            /// <summary>
            /// The class name is passed as the name for DbContext, which picks the connection
            /// string or database of that name.
            /// </summary>
            public MappingDbContext()
                : base(typeof(IdentityMappingManager).Name)
            { }

            public DbSet<IdentityMapping> Identities { get; set; }

            /// <summary>
            /// MapInheritedProperties with ToTable gives one table per concrete type, each row
            /// holding Id plus that subclass's own columns.
            /// </summary>
            protected override void OnModelCreating(DbModelBuilder modelBuilder)
            {
                modelBuilder.Entity<PlanIdentityMapping>()
                            .Map(m => { m.MapInheritedProperties(); m.ToTable("Plans"); });

                modelBuilder.Entity<AddOnIdentityMapping>()
                            .Map(m => { m.MapInheritedProperties(); m.ToTable("AddOns"); });

                modelBuilder.Entity<UserIdentityMapping>()
                            .Map(m => { m.MapInheritedProperties(); m.ToTable("Users"); });

                modelBuilder.Entity<PlanOrderIdentityMapping>()
                            .Map(m => { m.MapInheritedProperties(); m.ToTable("PlanOrders"); });

                modelBuilder.Entity<AddOnOrderIdentityMapping>()
                            .Map(m => { m.MapInheritedProperties(); m.ToTable("AddOnOrders"); });

                modelBuilder.Entity<AcceptedAddOnOrderIdentityMapping>()
                            .Map(m => { m.MapInheritedProperties(); m.ToTable("AcceptedAddOnOrders"); });
            }
        }

        /// <summary>
        /// The predicate is translated by the query provider, so it may only use expressions Entity
        /// Framework can turn into SQL.
        /// </summary>
        public async Task<T[]> GetMappings<T>(Expression<Func<T, bool>> predicate) where T : IdentityMapping
        {
            using (var db = new MappingDbContext())
                return await db.Identities
                               .OfType<T>()
                               .Where(predicate)
                               .ToArrayAsync();
        }

        /// <summary>
        /// Rebuilds the key with CreateId, so ids must come in the order the mapping constructor
        /// took them, and a missing key yields null.
        /// </summary>
        public async Task<T> GetMapping<T>(params string[] ids) where T : IdentityMapping
        {
            var id = IdentityMapping.CreateId(ids);
            using (var db = new MappingDbContext())
                return (await db.Identities
                                .OfType<T>()
                                .Where(i => i.Id == id)
                                .ToArrayAsync()).FirstOrDefault();
        }

        public async Task SetMapping<T>(T mapping) where T : IdentityMapping
        {
            using (var db = new MappingDbContext())
            {
                // Add inserts a new row, so saving a mapping whose key already exists in its table
                // makes the save fail.
                db.Identities.Add(mapping as IdentityMapping);
                await db.SaveChangesAsync();
            }
        }

        public async Task RemoveMapping<T>(T mapping) where T : IdentityMapping
        {
            using (var db = new MappingDbContext())
            {
                // The mapping came from an already disposed context, so it is attached first,
                // because Remove on an untracked entity throws.
                db.Identities.Attach(mapping as IdentityMapping);
                db.Identities.Remove(mapping as IdentityMapping);
                await db.SaveChangesAsync();
            }
        }
    }
}
