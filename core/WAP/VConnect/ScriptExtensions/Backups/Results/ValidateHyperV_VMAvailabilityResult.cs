/*
 * Binds ScriptResult to ValidateHyperV_VMAvailabilityDetails, so a script result carries the
 * IsVMAvailable flag.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.ScriptExtensions.Backups.Objects;

namespace SelbeLix.WAP.VConnect.ScriptExtensions.Backups.Results
{
    public class ValidateHyperV_VMAvailabilityResult : ScriptResult<ValidateHyperV_VMAvailabilityDetails>
    { }
}
