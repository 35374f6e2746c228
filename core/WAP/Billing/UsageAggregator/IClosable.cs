/*
 * Declares an asynchronous close that takes a timeout, returning bool.
 */
using System;
using System.Threading.Tasks;

namespace SelbeLix.WAP.Billing.UsageAggregator
{
	public interface IClosable
	{
		Task<bool> CloseAsync(TimeSpan timeout);
	}
}
