namespace SelbeLix.WAP.VConnect.Public.Contracts
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Base repository interface for data operations.
    /// </summary>
    public interface IBaseRepository : IDisposable
    {
        /// <summary>
        /// Commit all the changes
        /// </summary>
        /// <returns>Number of entries committed</returns>
        int SaveChanges();

        /// <summary>
        /// Commit all the changes asynchronously
        /// </summary>
        /// <returns>Number of entries committed</returns>
        Task<int> SaveChangesAsync();
    }
}
