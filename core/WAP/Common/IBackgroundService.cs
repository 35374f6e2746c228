/*
 * Lets a background service report its current health as an agent record.
 */
namespace SelbeLix.WAP.Common
{
    public interface IBackgroundService
    {
        IAgentHealthData GetHealth();
    }
}
