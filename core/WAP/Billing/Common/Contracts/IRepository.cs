/*
 * Base for the repositories here: begin an Entity Framework DbContextTransaction and save pending
 * changes either blocking or as a Task, each save yielding an int.
 */
using System.Data.Entity;
using System.Threading.Tasks;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public interface IRepository 
    {
        DbContextTransaction BeginTransaction();

        int SaveChanges();

        Task<int> SaveChangesAsync();
    }
}
