/*
 * Hands three fixed compute instance sizes to VConnectDataContext.SeedComputeInstance, which
 * decides what happens to rows that already exist.
 */
using System.Collections.Generic;
using SelbeLix.WAP.VConnect.Api.DataContext;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    /// <summary>
    /// Seeds the default compute instance sizes offered for new VMs; existing ones are kept.
    /// </summary>
    public class ComputeInstancesSeeder
    {
        private readonly VConnectDataContext _context;

        public ComputeInstancesSeeder(VConnectDataContext context)
        {
            _context = context;
        }

        public void SeedDefaultComputeInstances()
        {
            // Each size doubles the previous one: 1 core with 2048 MB, 2 with 4096, 4 with 8192.
            // 2048 MB is the "2 GB" in the text. Description is written by hand, so it must change
            // whenever the numbers do.
            _context.SeedComputeInstance(new List<ComputeInstanceData>
            {
                new ComputeInstanceData { Name = "Small", Category = "General", Description = "1 core, 2 GB", CPUCores = 1, MemoryMB = 2048, IsEnabled = true },
                new ComputeInstanceData { Name = "Medium", Category = "General", Description = "2 cores, 4 GB", CPUCores = 2, MemoryMB = 4096, IsEnabled = true },
                new ComputeInstanceData { Name = "Large", Category = "General", Description = "4 cores, 8 GB", CPUCores = 4, MemoryMB = 8192, IsEnabled = true }
            });
        }
    }
}
