/*
 * Extends the migration job input with a list of VM configs, which the constructor creates empty
 * after the base constructor runs.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SelbeLix.WAP.VConnect.Public.Contracts.Discovery
{
    public class VCenterVmMigrationJobInput : MigrationJobInput
    {
        public List<VmMigrationJobConfig> Configs { get; set; }

        public VCenterVmMigrationJobInput() : base()
        {
            Configs = new List<VmMigrationJobConfig>();
        }
    }
}
