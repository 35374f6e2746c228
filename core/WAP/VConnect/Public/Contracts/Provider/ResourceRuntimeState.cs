/*
 * Power state of a resource. Unknown is -1, so the default value 0 means Stopped, not Unknown.
 */
namespace SelbeLix.WAP.VConnect.Public.Contracts.Provider
{
    /// <summary>
    /// Defines resource runtime state.
    /// </summary>
    public enum ResourceRuntimeState
    {
        Unknown = -1,

        Stopped = 0,

        Running = 1,

        Suspended = 2,

        Transitioning = 3,

        Error = 4,

        Deallocating = 5
    }
}
