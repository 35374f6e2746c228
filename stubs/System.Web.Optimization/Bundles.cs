// Stand-in for Microsoft.AspNet.Web.Optimization: the bundle table the application registers its
// script and style bundles in (virtual path and the files each bundle includes). No view here renders them.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace System.Web.Optimization
{
    public class Bundle
    {
        private readonly List<string> includes = new List<string>();

        public Bundle(string virtualPath) { Path = virtualPath; }

        public string Path { get; }
        public IReadOnlyList<string> IncludedVirtualPaths => includes;

        public virtual Bundle Include(params string[] virtualPaths)
        {
            includes.AddRange(virtualPaths);
            return this;
        }
    }

    public class ScriptBundle : Bundle
    {
        public ScriptBundle(string virtualPath) : base(virtualPath) { }
    }

    public class StyleBundle : Bundle
    {
        public StyleBundle(string virtualPath) : base(virtualPath) { }
    }

    public class BundleCollection : IEnumerable<Bundle>
    {
        private readonly Dictionary<string, Bundle> bundles = new Dictionary<string, Bundle>(StringComparer.OrdinalIgnoreCase);

        public int Count => bundles.Count;

        public void Add(Bundle bundle) => bundles[bundle.Path] = bundle;

        public Bundle GetBundleFor(string bundleVirtualPath) => bundles.TryGetValue(bundleVirtualPath, out var b) ? b : null;

        public IEnumerator<Bundle> GetEnumerator() => bundles.Values.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class BundleTable
    {
        public static BundleCollection Bundles { get; } = new BundleCollection();
        /// <summary>
        /// Nothing reads this flag in this stub; in the library it decides whether bundles are
        /// served combined and minified.
        /// </summary>
        public static bool EnableOptimizations { get; set; }
    }
}
