/*
 * Adapts a Unity container to Web API's dependency resolver. Resolution failures become null or an
 * empty list, so Web API falls back to its own default services. BeginScope gives each scope its
 * own child container, which is disposed together with the scope.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http.Dependencies;
using Unity;

namespace SelbeLix.WAP.Billing.Api
{
    internal class WebApiUnityDependencyResolver : System.Web.Http.Dependencies.IDependencyResolver
    {
        protected IUnityContainer container;

        public WebApiUnityDependencyResolver(IUnityContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }
            this.container = container;
        }

        public object GetService(Type serviceType)
        {
            try
            {
                return container.Resolve(serviceType);
            }
            catch (ResolutionFailedException)
            {
                // Null is the signal Web API expects for a type the resolver cannot provide, after
                // which it uses its built-in service.
                return null;
            }
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            try
            {
                return container.ResolveAll(serviceType);
            }
            catch (ResolutionFailedException)
            {
                // An empty list rather than null keeps callers that enumerate the result working.
                return new List<object>();
            }
        }

        public IDependencyScope BeginScope()
        {
            // Web API opens one scope per request; disposing that scope disposes only the child
            // container and leaves the root intact.
            return new WebApiUnityDependencyResolver(container.CreateChildContainer());
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Disposes the wrapped container whatever the value of disposing; for the root
            // resolver this is the root container itself.
            container.Dispose();
        }
    }
}
