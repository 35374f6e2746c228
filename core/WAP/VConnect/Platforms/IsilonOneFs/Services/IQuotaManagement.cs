/*
 * Declares directory quota operations: setting a quota in bytes, deleting quotas, reading the
 * limit, and reading usage for one directory or its child directories.
 */
using SelbeLix.WAP.VConnect.DataContracts.IsilonOneFS;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SelbeLix.WAP.VConnect.Platforms.IsilonOneFs.Services
{
    public interface IQuotaManagement
    {
        Task SetDirQuota(string path, long quotaBytes);

        Task DeleteDirQuotas(string path);

        // in bytes
        Task<long> GetDirQuota(string path);

        Task<DirQuotaUsage> GetDirQuotaUsage(string path);

        Task<List<DirQuotaUsage>> GetChildDirQuotaUsage(string path);
    }
}
