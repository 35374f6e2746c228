// Stands in for the portal SDK's extension definition, controller base, configuration settings and
// application base (Microsoft.Portal.Framework, .ExtensionCore); the portal that loads extensions is not here.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Web.Mvc;

namespace Microsoft.Portal.Framework
{
    /// <summary>The request as the portal sees it.</summary>
    public class PortalRequestContext { }

    public abstract class ExtensionDefinition
    {
        protected ExtensionDefinition(string manifestPath) { ManifestPath = manifestPath; }
        public string ManifestPath { get; }
        public IList<IContentReferenceDescriptor> PreInitializeBundles { get; set; } = new List<IContentReferenceDescriptor>();
        public IDictionary<string, object> ExtensionConfiguration { get; set; } = new Dictionary<string, object>();
        public virtual string GetTitle(PortalRequestContext context) => GetType().Name;
        public virtual bool TraceAjaxErrors => false;
    }

    /// <summary>Serves the extension's home page: its title and client configuration as JSON.</summary>
    public abstract class ExtensionControllerBase : Controller
    {
        protected ExtensionControllerBase(ExtensionDefinition definition) { Definition = definition; }
        public ExtensionDefinition Definition { get; }

        public virtual ActionResult Index()
        {
            return Json(new { title = Definition.GetTitle(new PortalRequestContext()), configuration = Definition.ExtensionConfiguration }, JsonRequestBehavior.AllowGet);
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ConfigurationSettingAttribute : Attribute { }

    /// <summary>Fills each [ConfigurationSetting] property from the appSetting "ClassName.PropertyName" when present.</summary>
    public abstract class ConfigurationSettings
    {
        protected ConfigurationSettings()
        {
            foreach (var property in GetType().GetProperties())
            {
                if (!Attribute.IsDefined(property, typeof(ConfigurationSettingAttribute))) continue;
                string value = ConfigurationManager.AppSettings[GetType().Name + "." + property.Name];
                if (value == null) continue;
                object converted = property.PropertyType == typeof(Uri) ? new Uri(value) : TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(value);
                property.SetValue(this, converted);
            }
        }
    }
}

namespace Microsoft.Portal.Framework.ExtensionCore
{
    /// <summary>The extension's HttpApplication: Application_Start runs ApplicationStartHandler.</summary>
    public abstract class ExtensionApplicationBase : System.Web.HttpApplication
    {
        protected void Application_Start() { ApplicationStartHandler(); }
        protected virtual void ApplicationStartHandler() { }
    }
}
