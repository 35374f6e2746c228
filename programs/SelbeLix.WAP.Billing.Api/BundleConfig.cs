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
            // A style bundle, so the stylesheet gets CSS minification.
            bundles.Add(new StyleBundle("~/Content/Styles/InvoicePdf").Include
                       (
                       string.Concat("~/Content/Styles/InvoicePdf.css")
                       ));
        }
    }
}
