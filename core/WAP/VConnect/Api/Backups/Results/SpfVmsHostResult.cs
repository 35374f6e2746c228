/*
 * Script result carrying a list of SpfVmHostInfo entries; the constructor only chains to the base.
 */
using System.Collections.Generic;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Common.Backups.Objects;

namespace SelbeLix.WAP.VConnect.Api.Backups.Results
{
    public class SpfVmsHostResult : ScriptResult<List<SpfVmHostInfo>>
    {
        public SpfVmsHostResult() : base()
        {}
    }
}
