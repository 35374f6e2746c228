/*
 * Exports a JavaScript content bundle to the portal under two MEF contracts, and its file list
 * names a single app-relative script.
 */
using Microsoft.Portal.Framework;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace Microsoft.Portal.ExtensionCommon
{
    [Export(typeof(IDynamicContentDefinition))]
    [Export(typeof(IContentReferenceDescriptor))]
    public class ExtensionCommonScripts : ContentBundleDefinition
    {
        public ExtensionCommonScripts()
            : base(ContentMimeKind.JavaScript)
        {
        }

        protected override IEnumerable<ContentDescriptor> GetContentDescriptors(ApplicationContext context)
        {
            // The context argument is not read, so the list is the same one script path on every
            // call.
            return new List<ContentDescriptor> { new ContentDescriptor((AppRelativePath)"~/Content/Scripts/ExtensionCommon.js", true) };
        }
    }
}
