/*
 * Enumerates five decision outcomes; underlying values run from zero in declared order.
 */
using SelbeLix.Payment.CyberSource.Interfaces;

namespace SelbeLix.Payment.CyberSource.DataContracts
{
    public enum DecisionType
    {
        Accept,
        Decline,
        Review,
        Error,
        Cancel
    }
}
