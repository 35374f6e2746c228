/*
 * Contract for a background service controlled through Initialize, Start and Stop.
 */
namespace SelbeLix.Operations.Common
{
	public interface IAgentService : SelbeLix.WAP.Common.IBackgroundService
	{
		void Initialize();
		void Start();
		void Stop();
	}
}
