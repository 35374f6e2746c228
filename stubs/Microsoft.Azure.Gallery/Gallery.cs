// Stands in for the Azure Stack gallery packaging SDK (Microsoft.Azure.Gallery.*): reads a gallery
// item's Manifest.json and packs the item's folder into an .azpkg archive (a zip file).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Newtonsoft.Json;

namespace Microsoft.Azure.Gallery.Helpers
{
    /// <summary>Receives the packager's messages.</summary>
    public interface ILogger
    {
        void Information(string message);
        void Error(string message);
        void Error(Exception exception);
        void Warning(string message);
    }
}

namespace Microsoft.Azure.Gallery.Packaging.Models
{
    /// <summary>A file of the gallery item named in the manifest (template, UI definition ...).</summary>
    public class Artifact
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string Path { get; set; }
        public bool? IsDefault { get; set; }
    }
}

namespace Microsoft.Azure.Gallery.Packaging.Models.Mooncake
{
    internal static class NamespaceMarker { }
}

namespace Microsoft.Azure.Gallery.Common.Utilities
{
    internal static class NamespaceMarker { }
}

namespace Microsoft.Azure.Gallery.Packaging
{
    using Microsoft.Azure.Gallery.Packaging.Models;

    /// <summary>A gallery item's Manifest.json. Members the stand-in does not model are kept as they were read.</summary>
    public class Manifest
    {
        [JsonProperty("$schema")] public string Schema { get; set; }
        public string Name { get; set; }
        public string Publisher { get; set; }
        public string Version { get; set; }
        public string DisplayName { get; set; }
        public string PublisherDisplayName { get; set; }
        public string PublisherLegalName { get; set; }
        public List<Artifact> Artifacts { get; set; }
        [JsonExtensionData] public IDictionary<string, Newtonsoft.Json.Linq.JToken> Other { get; set; }

        public static bool TryLoadFrom(Stream stream, bool validate, out Manifest manifest, out IList<string> errors)
        {
            errors = new List<string>();
            manifest = null;
            try
            {
                using (var reader = new StreamReader(stream))
                    manifest = JsonConvert.DeserializeObject<Manifest>(reader.ReadToEnd());
            }
            catch (JsonException ex)
            {
                errors.Add("Manifest is not valid JSON: " + ex.Message);
                return false;
            }
            if (manifest == null) errors.Add("Manifest is empty.");
            else
            {
                if (string.IsNullOrEmpty(manifest.Name)) errors.Add("Manifest has no name.");
                if (string.IsNullOrEmpty(manifest.Publisher)) errors.Add("Manifest has no publisher.");
                if (string.IsNullOrEmpty(manifest.Version)) errors.Add("Manifest has no version.");
                if (manifest.Artifacts == null) manifest.Artifacts = new List<Artifact>();
            }
            if (errors.Count > 0) manifest = null;
            return manifest != null;
        }
    }
}

namespace Microsoft.Azure.Gallery.Service.Client
{
    using Microsoft.Azure.Gallery.Helpers;
    using Microsoft.Azure.Gallery.Packaging;

    public static class GalleryServiceAdminClient
    {
        /// <summary>
        /// Packs the folder of the manifest into OUTDIR\Publisher.Name.Version.azpkg and returns that
        /// file's path; problems go into errors (then null is returned).
        /// </summary>
        public static string Package(string manifestFilePath, string outputDirectory, out IList<string> errors, ILogger logger)
        {
            Manifest manifest;
            using (var stream = File.OpenRead(manifestFilePath))
                Manifest.TryLoadFrom(stream, true, out manifest, out errors);
            if (manifest == null) { foreach (var e in errors) logger?.Error(e); return null; }

            var itemDir = Path.GetDirectoryName(Path.GetFullPath(manifestFilePath));
            foreach (var artifact in manifest.Artifacts)
            {
                if (artifact.Path != null && !File.Exists(Path.Combine(itemDir, artifact.Path.Replace('\\', Path.DirectorySeparatorChar))))
                    errors.Add("Artifact '" + artifact.Name + "' file not found: " + artifact.Path);
            }
            if (errors.Count > 0) { foreach (var e in errors) logger?.Error(e); return null; }

            Directory.CreateDirectory(outputDirectory);
            var packagePath = Path.Combine(outputDirectory, manifest.Publisher + "." + manifest.Name + "." + manifest.Version + ".azpkg");
            if (File.Exists(packagePath)) File.Delete(packagePath);
            ZipFile.CreateFromDirectory(itemDir, packagePath);
            logger?.Information("Created gallery package " + packagePath);
            return packagePath;
        }
    }
}
