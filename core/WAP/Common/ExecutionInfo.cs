/*
 * Pairs a worker thread with the stop flag its loop checks between queued items.
 */
using SelbeLix.WAP.Common.PowerShell.PsHost;
using System.Threading;

namespace SelbeLix.WAP.Common
{
    public class ExecutionInfo 
    {
        public ExecutionInfo()
        {
        }
        public Thread RunningThread { get; set; }
        public bool IsCanceled { get; set; }
    }
}
