// Stand-in for Unity.Mvc (Microsoft.Practices.Unity.Mvc) on the served Unity 5 container: a lifetime
// manager that keeps one instance per web request (disposed when the request ends, by
// UnityPerRequestHttpModule), the MVC dependency resolver and a filter provider that injects filter attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Unity;
using Unity.Lifetime;

namespace Microsoft.Practices.Unity.Mvc
{
    public class PerRequestLifetimeManager : LifetimeManager, IInstanceLifetimeManager, IFactoryLifetimeManager, ITypeLifetimeManager
    {
        private readonly object key = new object();

        public override object GetValue(ILifetimeContainer container = null)
        {
            var values = UnityPerRequestHttpModule.Values;
            return values.TryGetValue(key, out var value) ? value : NoValue;
        }

        public override void SetValue(object newValue, ILifetimeContainer container = null) =>
            UnityPerRequestHttpModule.Values[key] = newValue;

        public override void RemoveValue(ILifetimeContainer container = null)
        {
            var values = UnityPerRequestHttpModule.Values;
            if (values.TryGetValue(key, out var value))
            {
                values.Remove(key);
                (value as IDisposable)?.Dispose();
            }
        }

        protected override LifetimeManager OnCreateLifetimeManager() => new PerRequestLifetimeManager();
    }

    public class UnityPerRequestHttpModule : IHttpModule
    {
        private static readonly object ModuleKey = new object();
        [ThreadStatic] private static Dictionary<object, object> threadValues;

        /// <summary>The per-request instances: in the current request's items, else per thread.</summary>
        internal static Dictionary<object, object> Values
        {
            get
            {
                var context = HttpContext.Current;
                // With no current HttpContext, this stub falls back to a per-thread dictionary
                // that EndRequest never clears, so per-request instances live on for that thread;
                // Unity.Mvc's module throws InvalidOperationException there instead.
                if (context == null) return threadValues ?? (threadValues = new Dictionary<object, object>());
                if (!(context.Items[ModuleKey] is Dictionary<object, object> values))
                    context.Items[ModuleKey] = values = new Dictionary<object, object>();
                return values;
            }
        }

        public void Init(HttpApplication context) => context.EndRequest += (s, e) =>
        {
            if (!(HttpContext.Current?.Items[ModuleKey] is Dictionary<object, object> values)) return;
            foreach (var d in values.Values.OfType<IDisposable>()) d.Dispose();
            values.Clear();
        };

        public void Dispose() { }
    }

    public class UnityDependencyResolver : IDependencyResolver
    {
        private readonly IUnityContainer container;

        public UnityDependencyResolver(IUnityContainer container) { this.container = container; }

        public object GetService(Type serviceType)
        {
            if (typeof(IController).IsAssignableFrom(serviceType) || container.IsRegistered(serviceType))
                return container.Resolve(serviceType);
            return null;
        }

        public IEnumerable<object> GetServices(Type serviceType) => container.ResolveAll(serviceType);
    }

    public class UnityFilterAttributeFilterProvider : FilterAttributeFilterProvider
    {
        private readonly IUnityContainer container;

        public UnityFilterAttributeFilterProvider(IUnityContainer container) { this.container = container; }

        protected override IEnumerable<FilterAttribute> GetControllerAttributes(ControllerContext controllerContext, ActionDescriptor actionDescriptor)
        {
            var attributes = base.GetControllerAttributes(controllerContext, actionDescriptor).ToList();
            foreach (var a in attributes) container.BuildUp(a.GetType(), a);
            return attributes;
        }

        protected override IEnumerable<FilterAttribute> GetActionAttributes(ControllerContext controllerContext, ActionDescriptor actionDescriptor)
        {
            var attributes = base.GetActionAttributes(controllerContext, actionDescriptor).ToList();
            foreach (var a in attributes) container.BuildUp(a.GetType(), a);
            return attributes;
        }
    }
}
