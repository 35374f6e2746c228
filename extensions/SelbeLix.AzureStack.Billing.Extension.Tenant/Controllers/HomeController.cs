/*
 * An MVC controller with no actions of its own, built by MEF with the extension definition;
 * NonShared gives each import a fresh instance.
 */
using System.ComponentModel.Composition;
using System.Web;
using System.Web.Mvc;
using Microsoft.Portal.Framework;

namespace SelbeLix.AzureStack.Billing.Extension.Tenant.Controllers
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class HomeController : ExtensionControllerBase
    {
        [ImportingConstructor]
        public HomeController(ExtensionDefinition definition)
            : base(definition)
        {
        }
    }
}
