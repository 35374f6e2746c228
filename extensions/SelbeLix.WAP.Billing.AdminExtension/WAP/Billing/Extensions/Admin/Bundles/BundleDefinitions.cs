/*
 * Registers the admin extension's service-offer script and stylesheet as portal content bundles
 * through MEF exports. Each class turns its fixed list of virtual paths into content descriptors.
 * The script paths take a suffix filled into "{0}"; the stylesheet path is used as is.
 */
using SelbeLix.WAP.Billing.Common;
using Microsoft.Portal.Framework;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace SelbeLix.WAP.Billing.Extensions.Admin.Bundles
{
    [Export(typeof(IDynamicContentDefinition)), Export(typeof(IContentReferenceDescriptor))]
    public sealed class SelbeLixBillingAdminServiceOfferScripts : ContentBundleDefinition
    {
        /// <summary>
        /// The initializer runs first and the static constructor then overwrites it, so MINIFY is
        /// ".min" by the time any descriptor is built.
        /// </summary>
        private static readonly string MINIFY = string.Empty;

        /// <summary>
        /// "{0}" receives the suffix, e.g. "SelbeLixBillingAdmin.ServiceOffer.min.js".
        /// </summary>
        static readonly IEnumerable<string> scriptPaths = new string[]
        {
            "~/Content/SelbeLixBillingAdmin/ServiceOffer/SelbeLixBillingAdmin.ServiceOffer{0}.js"
        };

        // Static type constructor to give .min suffix to scripts.
        static SelbeLixBillingAdminServiceOfferScripts()
        {
            MINIFY = ".min";
        }

        [ImportingConstructor]
        public SelbeLixBillingAdminServiceOfferScripts()
            : base(ContentMimeKind.JavaScript)
        {
        }

        /// <summary>
        /// The context is not used. Each path is formatted with MINIFY, so "...ServiceOffer{0}.js"
        /// becomes "...ServiceOffer.min.js", and is marked inProofDomain.
        /// </summary>
        protected override IEnumerable<ContentDescriptor> GetContentDescriptors(ApplicationContext context)
        {
            return scriptPaths.Select(
                path => new ContentDescriptor(
                    string.Format(path, MINIFY),
                    inProofDomain: true));
        }
    }



    [Export(typeof(IDynamicContentDefinition)), Export(typeof(IContentReferenceDescriptor))]
    public sealed class SelbeLixBillingAdminServiceOfferCss : ContentBundleDefinition
    {
        private static readonly IEnumerable<string> cssPaths = new string[]
        {
            "~/Content/SelbeLixBillingAdmin/ServiceOffer/SelbeLixBillingAdmin.ServiceOffer.css"
        };

        [ImportingConstructor]
        public SelbeLixBillingAdminServiceOfferCss()
            : base(ContentMimeKind.CascadingStyleSheet)
        {
        }

        protected override IEnumerable<ContentDescriptor> GetContentDescriptors(ApplicationContext context)
        {
            // Unlike the script paths, these paths are not formatted, so a "{0}" in them would
            // stay literal.
            return cssPaths.Select(
                path => new ContentDescriptor(
                    path,
                    inProofDomain: true));
        }
    }
}
