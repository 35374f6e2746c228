/*
 * Script result carrying one VmmHostUserAccount; the constructor only chains to the base.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Common.Backups.Objects;

namespace SelbeLix.WAP.VConnect.Api.Backups.Results
{
    public class VmmHostUserAccountResult : ScriptResult<VmmHostUserAccount>
    {
        public VmmHostUserAccountResult() : base()
        {}
    }
}
