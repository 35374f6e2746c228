// Stand-in for WebActivatorEx: before the web application starts, ASP.NET runs ActivationManager.Run,
// which calls every [assembly: PreApplicationStartMethod] method of the loaded assemblies and arranges for
// the [assembly: ApplicationShutdownMethod] methods to run when the application domain unloads.
using System;
using System.Linq;
using System.Reflection;

[assembly: System.Web.PreApplicationStartMethod(typeof(WebActivatorEx.ActivationManager), "Run")]

namespace WebActivatorEx
{
    public abstract class BaseActivationMethodAttribute : Attribute
    {
        protected BaseActivationMethodAttribute(Type type, string methodName)
        {
            Type = type;
            MethodName = methodName;
        }

        public Type Type { get; }
        public string MethodName { get; }

        public void InvokeMethod() =>
            Type.GetMethod(MethodName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, null);
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class PreApplicationStartMethodAttribute : BaseActivationMethodAttribute
    {
        public PreApplicationStartMethodAttribute(Type type, string methodName) : base(type, methodName) { }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ApplicationShutdownMethodAttribute : BaseActivationMethodAttribute
    {
        public ApplicationShutdownMethodAttribute(Type type, string methodName) : base(type, methodName) { }
    }

    public static class ActivationManager
    {
        private static bool hasRun;

        /// <summary>
        /// Runs the methods in assembly and attribute order, with no sorting by an Order value and
        /// no post-start stage, unlike WebActivatorEx, which sorts each kind by Order and also
        /// calls PostApplicationStartMethod methods.
        /// </summary>
        private static void RunAll<T>() where T : BaseActivationMethodAttribute
        {
            foreach (var a in System.Web.Compilation.BuildManager.GetReferencedAssemblies().Cast<Assembly>())
                foreach (var attribute in a.GetCustomAttributes(typeof(T), false).Cast<T>())
                    attribute.InvokeMethod();
        }

        public static void Run()
        {
            if (hasRun) return;
            hasRun = true;
            RunAll<PreApplicationStartMethodAttribute>();
            AppDomain.CurrentDomain.DomainUnload += (s, e) => RunAll<ApplicationShutdownMethodAttribute>();
        }
    }
}
