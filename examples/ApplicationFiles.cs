using System;
using System.Collections;
using System.IO;
using System.Web;
using System.Web.Caching;
using System.Web.Hosting;

namespace SelbeLix.Examples
{
    /// <summary>
    /// The portal's own files (its Views/) found by their path under the application's folder. Mono's default provider
    /// maps a path through HttpContext.Current, which the code after an await doesn't have under Mono (the async
    /// continuation runs in the captured execution context, without the request's), so MVC found no view there.
    /// </summary>
    public sealed class ApplicationFiles : VirtualPathProvider
    {
        private static string PhysicalPath(string virtualPath) =>
            Path.Combine(HttpRuntime.AppDomainAppPath, VirtualPathUtility.ToAppRelative(virtualPath).TrimStart('~', '/'));

        public override bool FileExists(string virtualPath) => File.Exists(PhysicalPath(virtualPath));

        public override bool DirectoryExists(string virtualDir) => Directory.Exists(PhysicalPath(virtualDir));

        public override VirtualFile GetFile(string virtualPath) => File.Exists(PhysicalPath(virtualPath)) ? new ApplicationFile(virtualPath) : Previous.GetFile(virtualPath);

        public override CacheDependency GetCacheDependency(string virtualPath, IEnumerable virtualPathDependencies, DateTime utcStart) => null;

        private sealed class ApplicationFile : VirtualFile
        {
            public ApplicationFile(string virtualPath) : base(virtualPath) { }

            public override Stream Open() => File.OpenRead(PhysicalPath(VirtualPath));
        }
    }
}
