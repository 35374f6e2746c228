/*
 * Registers the script and style bundles that MVC views reference by virtual path, each joining
 * its listed files.
 */
using System.Web;
using System.Web.Optimization;

namespace SelbeLix.AzureStack.Billing.RP.Web
{
    public class MvcBundleConfig
    {
        public static void RegisterBundles(BundleCollection bundles)
        {
            // {version} matches the version number in the file name, so an updated jQuery file
            // needs no path change.
            bundles.Add(new ScriptBundle("~/bundles/jquery").Include(
                        "~/Scripts/jquery-{version}.js"));

            // The * wildcard includes every matching modernizr script.
            bundles.Add(new ScriptBundle("~/bundles/modernizr").Include(
                        "~/Scripts/modernizr-*"));

            bundles.Add(new ScriptBundle("~/bundles/bootstrap").Include(
                      "~/Scripts/bootstrap.js",
                      "~/Scripts/respond.js"));

            bundles.Add(new StyleBundle("~/Content/css").Include(
                      "~/Content/bootstrap.css",
                      "~/Content/site.css"));
        }
    }
}
