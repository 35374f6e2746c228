// Stands in for the portal SDK's content bundles (Microsoft.Portal.Framework): an extension lists
// the scripts/stylesheets a bundle serves; the portal host that would serve them is not here.
using System.Collections.Generic;

namespace Microsoft.Portal.Framework
{
    public enum ContentMimeKind { JavaScript, CascadingStyleSheet }

    public interface IContentReferenceDescriptor { }

    public interface IDynamicContentDefinition
    {
        IEnumerable<ContentDescriptor> GetContent(ApplicationContext context);
    }

    /// <summary>What the host passes when it asks a bundle for its content.</summary>
    public class ApplicationContext { }

    /// <summary>An application-relative path ("~/...").</summary>
    public struct AppRelativePath
    {
        public AppRelativePath(string path) { Path = path; }
        public string Path { get; }
        public static explicit operator AppRelativePath(string path) => new AppRelativePath(path);
        public override string ToString() => Path;
    }

    public class ContentDescriptor
    {
        public ContentDescriptor(AppRelativePath path, bool inProofDomain) { Path = path; InProofDomain = inProofDomain; }
        public ContentDescriptor(string path, bool inProofDomain) : this(new AppRelativePath(path), inProofDomain) { }
        public AppRelativePath Path { get; }
        public bool InProofDomain { get; }
    }

    public abstract class ContentBundleDefinition : IDynamicContentDefinition, IContentReferenceDescriptor
    {
        protected ContentBundleDefinition(ContentMimeKind mimeKind) { MimeKind = mimeKind; }
        public ContentMimeKind MimeKind { get; }
        protected abstract IEnumerable<ContentDescriptor> GetContentDescriptors(ApplicationContext context);
        public IEnumerable<ContentDescriptor> GetContent(ApplicationContext context) => GetContentDescriptors(context);
    }
}
