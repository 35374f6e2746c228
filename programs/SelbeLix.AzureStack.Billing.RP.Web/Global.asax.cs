using System;
using System.Configuration;
using System.Diagnostics;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Optimization;

using Microsoft.Azure.ResourceProvider.Common.Exceptions;

using SelbeLix.AzureStack.Billing.RP.Web.Common;
using SelbeLix.AzureStack.Billing.RP.Web.ErrorHandling;
using Microsoft.Azure.ResourceProvider.Common.Tracing;
using TraceContext = Microsoft.Azure.ResourceProvider.Common.Tracing.TraceContext;

namespace SelbeLix.AzureStack.Billing.RP.Web
{
    /// <summary>
    /// Defines the operations of the billing RP http handler.
    /// </summary>
    public class BillingRpHttpApplication : HttpApplication
    {
        /// <summary>
        /// Gets the current version of the service assembly.
        /// </summary>
        internal static string CurrentVersion => FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;

        /// <summary>
        /// The etwTraceLogger is identical because the class has no internal state (other than constants) 
        /// and can therefore be safely shared between multiple threads.
        /// </summary>
        private static readonly TraceLogger etwTraceLogger = new TraceLogger();

        /// <summary>
        /// Starts the Resource Provider.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event arguments.</param>
        protected void Application_Start(object sender, EventArgs e)
        {
            // Every start-up message below is written through this context, so the start and end
            // entries share one scope.
            var tracingContext = new TraceContext(etwTraceLogger, "Application Start");
            using (tracingContext.CreateScope())
            {
                try
                {
                    // CurrentVersion reads the file version of the executing assembly from disk
                    // each time it is used.
                    tracingContext.Info(new TraceMessage("Service '{0}', with version '{1}', starting...", GetType().Name, CurrentVersion));

                    // MVC areas, filters, routes and bundles are registered before Web API so both
                    // stacks are ready when the first request arrives.
                    AreaRegistration.RegisterAllAreas();
                    MvcFilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
                    MvcRouteConfig.RegisterRoutes(RouteTable.Routes);
                    MvcBundleConfig.RegisterBundles(BundleTable.Bundles);

                    WebApiConfig.Register(GlobalConfiguration.Configuration, etwTraceLogger);
                    // EnsureInitialized applies the attribute routes and handlers set up in
                    // Register; without it they would be built lazily on the first request.
                    GlobalConfiguration.Configuration.EnsureInitialized();

                    tracingContext.Info(new TraceMessage("Service '{0}', with version '{1}', successfully started.", GetType().Name, CurrentVersion));
                }
                catch (ConfigurationException ex)
                {
                    // Only configuration and resource provider exceptions are caught and logged
                    // here; they are then rethrown so start-up fails.
                    tracingContext.Error(new TraceMessage("Service '{0}', with version '{1}', failed to start due to an unhandled configuration exception.", GetType().Name, CurrentVersion), ex);
                    throw;
                }
                catch (ResourceProviderException ex)
                {
                    // Any other exception type is not caught here and leaves Application_Start.
                    tracingContext.Error(new TraceMessage("Service '{0}', with version '{1}', failed to start due an unhandled exception.", GetType().Name, CurrentVersion), ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Masks the inclusion of the "Server" header that will reveal the application server being used in the response.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event arguments.</param>
        protected virtual void Application_BeginRequest(object sender, EventArgs e)
        {
            (sender as HttpApplication)?.Context?.Response.Headers.Remove("Server");
        }
    }
}
