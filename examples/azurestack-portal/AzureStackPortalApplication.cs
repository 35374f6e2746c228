using System;
using System.ComponentModel.Composition.Hosting;
using System.Web.Mvc;
using System.Web.Routing;
using SelbeLix.AzureStack.Billing.Extension.Tenant;

namespace SelbeLix.Examples.AzureStackPortal
{
    /// <summary>
    /// What the Azure Stack portal's extension host does for the billing tenant extension, and no more: runs the
    /// extension's own application start (its routes: "/" is Home/Index) and makes the extension's controllers from its
    /// MEF exports (HomeController imports the exported BillingTenantExtensionDefinition). Web.config holds the
    /// extension's ApplicationConfiguration settings.
    /// </summary>
    public class AzureStackPortalApplication : BillingExtensionMvcApplication
    {
        protected override void ApplicationStartHandler()
        {
            base.ApplicationStartHandler();
            var exports = new CompositionContainer(new AssemblyCatalog(typeof(BillingTenantExtensionDefinition).Assembly));
            ControllerBuilder.Current.SetControllerFactory(new ExportedControllers(exports));
        }

        private sealed class ExportedControllers : DefaultControllerFactory
        {
            private readonly CompositionContainer exports;

            public ExportedControllers(CompositionContainer exports) { this.exports = exports; }

            protected override IController GetControllerInstance(RequestContext requestContext, Type controllerType) =>
                controllerType == null ? base.GetControllerInstance(requestContext, controllerType)
                    : (IController)exports.GetExportedValue<object>(System.ComponentModel.Composition.AttributedModelServices.GetContractName(controllerType));
        }
    }
}
