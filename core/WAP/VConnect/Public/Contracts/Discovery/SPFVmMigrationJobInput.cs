/*
 * Extends the shared migration job input with a list of SpfVmMigrationJobConfig entries.
 */
using SelbeLix.Operations.Common;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.Public.Contracts.Discovery
{
    public class SpfVmMigrationJobInput : MigrationJobInput
    {
        public List<SpfVmMigrationJobConfig> Configs { get; set; }

        public SpfVmMigrationJobInput()
        {
            // The list starts empty rather than null, so entries can be added at once.
            Configs = new List<SpfVmMigrationJobConfig>();
        }
    }
}
