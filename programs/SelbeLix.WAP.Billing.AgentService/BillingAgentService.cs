namespace SelbeLix.WAP.Billing.AgentService
{
    using SelbeLix.Billing.Contracts;
    using System;
    using System.Runtime.InteropServices;
    using System.ServiceProcess;

    /// <summary>
    /// This enum lists various Service States supported.
    /// </summary>
    public enum ServiceState
    {
        /// <summary>
        /// The service has no service process allocated.
        /// </summary>
        SERVICE_STOPPED = 1,
        /// <summary>
        /// Service is starting. 
        /// </summary>
        SERVICE_START_PENDING = 2,
        /// <summary>
        /// Service is stopping.
        /// </summary>
        SERVICE_STOP_PENDING = 3,
        /// <summary>
        /// Service is running.
        /// </summary>
        SERVICE_RUNNING = 4,
        /// <summary>
        /// Service is awakening.
        /// </summary>
        SERVICE_CONTINUE_PENDING = 5,
        /// <summary>
        /// Service is pausing.
        /// </summary>
        SERVICE_PAUSE_PENDING = 6,
        /// <summary>
        /// Service is paused.
        /// </summary>
        SERVICE_PAUSED = 7,
    }

    /// <summary>
    /// This structure represents a Windows Service and its attributes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ServiceStatus
    {
        /// <summary>
        /// Service Type. See https://msdn.microsoft.com/en-us/library/windows/desktop/ms685996(v=vs.85).aspx for values.
        /// </summary>
        public long dwServiceType;
        /// <summary>
        /// Current State of the Service.
        /// </summary>
        public ServiceState dwCurrentState;
        /// <summary>
        /// Service Controls accepted. See https://msdn.microsoft.com/en-us/library/windows/desktop/ms685996(v=vs.85).aspx for values.
        /// </summary>
        public long dwControlsAccepted;
        /// <summary>
        /// Service Exit Code.
        /// </summary>
        public long dwWin32ExitCode;
        /// <summary>
        /// Service-specific Exit Code.
        /// </summary>
        public long dwServiceSpecificExitCode;
        /// <summary>
        /// Check point value reported during lengthy operations.
        /// </summary>
        public long dwCheckPoint;
        /// <summary>
        /// Estimated time required for a pending operation, in milliseconds.
        /// </summary>
        public long dwWaitHint;
    }

    /// <summary>
    /// The Windows service (run by mono-service on Linux): starts the agent when the service
    /// starts and stops it when the service stops.
    /// </summary>
    public class BillingAgentService : ServiceBase
    {
        private readonly AgentServiceLifeCycleHandler _handler;

        public BillingAgentService()
        {
            ServiceName = nameof(BillingAgentService);
            CanStop = true;
            CanShutdown = true;
            _handler = new AgentServiceLifeCycleHandler(ServiceName, new AgentEventLogger());
        }

        protected override void OnStart(string[] args)
        {
            _handler.OnStart();
        }

        protected override void OnStop()
        {
            _handler.OnStop();
        }

        protected override void OnShutdown()
        {
            _handler.OnStop();
        }
    }
}
