/*
 * Defines the callback signature used to report a component heartbeat.
 */
namespace SelbeLix.WAP.Billing.UsageAggregator
{
	public delegate void HeartBeatDelegate(string componentId, bool isMaster = true, string message = null);
}
