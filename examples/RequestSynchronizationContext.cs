using System.Threading;
using System.Web;

namespace SelbeLix.Examples
{
    /// <summary>
    /// What ASP.NET on IIS gives an async MVC action and Mono's ASP.NET doesn't: MVC's completion of the action (result
    /// filters such as [OutputCache]) runs with the request's HttpContext.Current. The code after an await inside the
    /// action still runs without it (Mono keeps it in the call context that the continuation's execution context
    /// replaces): see ApplicationFiles. The portal examples' applications set it for each request.
    /// </summary>
    public sealed class RequestSynchronizationContext : SynchronizationContext
    {
        private readonly HttpContext context;

        public RequestSynchronizationContext(HttpContext context) { this.context = context; }

        public override void Post(SendOrPostCallback d, object state) => ThreadPool.QueueUserWorkItem(_ => Send(d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            var previous = Current;
            var previousContext = HttpContext.Current;
            SetSynchronizationContext(this);
            HttpContext.Current = context;
            try { d(state); }
            finally
            {
                HttpContext.Current = previousContext;
                SetSynchronizationContext(previous);
            }
        }

        public override SynchronizationContext CreateCopy() => this;
    }
}
