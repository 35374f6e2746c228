using System.Linq;
using System.Web;
using System.Web.Optimization;

namespace SelbeLix.WAP.Billing.Api
{
    public class BundleConfig
    {
        // For more information on Bundling, visit http://go.microsoft.com/fwlink/?LinkId=254725
        public static void RegisterBundles(BundleCollection bundles)
        {
            // A script bundle pointing at a stylesheet applies script minification to CSS.
            bundles.Add(new ScriptBundle("~/Content/Styles/InvoicePdf").Include
                       (
                       string.Concat("~/Content/Styles/InvoicePdf.css")
                       ));
        }
    }
}
