// Stand-in for Web Deploy (Microsoft.Web.Deployment) and the DeploymentObjects helper around it.
// There is no Web Deploy server here: a site is a local folder named after the publish profile's
// msdeploySite under WEBDEPLOY_SITES_ROOT (default: <temp>/webdeploy-sites). Deploying copies a
// content folder or .zip package into it; downloading copies it out.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Web.Deployment;

namespace Microsoft.Web.Deployment
{
    public class DeploymentTraceEventArgs : EventArgs
    {
        public DeploymentTraceEventArgs(string message) { Message = message; }

        public string Message { get; private set; }

        public override string ToString() { return Message; }
    }

    public class DeploymentChangeSummary
    {
        public int ObjectsAdded { get; set; }
        public int ObjectsUpdated { get; set; }
        public int ObjectsDeleted { get; set; }
        public int Errors { get; set; }
        public int Warnings { get; set; }
        public long BytesCopied { get; set; }
        public int TotalChanges { get { return ObjectsAdded + ObjectsUpdated + ObjectsDeleted; } }
    }
}

namespace DeploymentObjects
{
    public class DeploymentArgs
    {
        public string SourcePath { get; set; }
        public string PublishSettingsXml { get; set; }
        public string Password { get; set; }
        public bool AllowUntrusted { get; set; }
        public bool DeleteExistingFiles { get; set; }
        public TraceLevel TraceLevel { get; set; }
        public bool WhatIf { get; set; }
        public string TargetPath { get; set; }
        public bool UseChecksum { get; set; }
    }

    public class WebDeployHelper
    {
        public event EventHandler<DeploymentTraceEventArgs> DeploymentTraceEventHandler;

        /// <summary>
        /// In this stub, password, allowUntrusted and traceLevel are ignored and every change is
        /// traced, while Web Deploy uses them to authenticate to the remote server, accept an
        /// untrusted certificate and filter trace messages. useChecksum is ignored as well: files
        /// are always compared byte by byte, whereas Web Deploy by default compares size and
        /// timestamp and uses checksums only when asked.
        /// </summary>
        public DeploymentChangeSummary DeployContentToOneSite(string contentPath, string publishSettingsXml, string password = null,
            bool allowUntrusted = false, bool doNotDelete = true, TraceLevel traceLevel = TraceLevel.Off, bool whatIf = false,
            string targetPath = null, bool useChecksum = false)
        {
            string siteDir = SiteDirectory(publishSettingsXml);
            if (!string.IsNullOrEmpty(targetPath))
                siteDir = Path.Combine(siteDir, targetPath.TrimStart('/', '\\'));

            string source = contentPath;
            string extracted = null;
            if (File.Exists(contentPath) && contentPath.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
            {
                extracted = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
                ZipFile.ExtractToDirectory(contentPath, extracted);
                source = extracted;
            }
            if (!Directory.Exists(source))
                throw new DirectoryNotFoundException("Content path '" + contentPath + "' does not exist.");

            try
            {
                return Sync(source, siteDir, !doNotDelete, whatIf);
            }
            finally
            {
                if (extracted != null) Directory.Delete(extracted, true);
            }
        }

        public DeploymentChangeSummary DownloadSite(string publishSettingsXml, string targetDir)
        {
            string siteDir = SiteDirectory(publishSettingsXml);
            if (!Directory.Exists(siteDir))
                throw new DirectoryNotFoundException("Site folder '" + siteDir + "' does not exist.");
            return Sync(siteDir, targetDir, false, false);
        }

        private string SiteDirectory(string publishSettingsXml)
        {
            var profile = XDocument.Parse(publishSettingsXml).Descendants("publishProfile")
                .FirstOrDefault(p => (string)p.Attribute("publishMethod") == "MSDeploy")
                ?? XDocument.Parse(publishSettingsXml).Descendants("publishProfile").FirstOrDefault();
            string site = profile == null ? null : (string)profile.Attribute("msdeploySite");
            if (string.IsNullOrEmpty(site))
                throw new InvalidOperationException("The publish settings name no msdeploySite.");
            string root = Environment.GetEnvironmentVariable("WEBDEPLOY_SITES_ROOT");
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(Path.GetTempPath(), "webdeploy-sites");
            return Path.Combine(root, site);
        }

        private DeploymentChangeSummary Sync(string source, string dest, bool deleteExtra, bool whatIf)
        {
            var summary = new DeploymentChangeSummary();
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string rel = file.Substring(source.Length).TrimStart(Path.DirectorySeparatorChar);
                string target = Path.Combine(dest, rel);
                bool exists = File.Exists(target);
                if (exists && File.ReadAllBytes(target).SequenceEqual(File.ReadAllBytes(file)))
                    continue;
                if (exists) summary.ObjectsUpdated++; else summary.ObjectsAdded++;
                summary.BytesCopied += new FileInfo(file).Length;
                Trace((exists ? "Updating " : "Adding ") + rel);
                if (whatIf) continue;
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
            if (deleteExtra && Directory.Exists(dest))
            {
                foreach (var file in Directory.GetFiles(dest, "*", SearchOption.AllDirectories))
                {
                    string rel = file.Substring(dest.Length).TrimStart(Path.DirectorySeparatorChar);
                    if (File.Exists(Path.Combine(source, rel))) continue;
                    summary.ObjectsDeleted++;
                    Trace("Deleting " + rel);
                    if (!whatIf) File.Delete(file);
                }
            }
            return summary;
        }

        private void Trace(string message)
        {
            var handler = DeploymentTraceEventHandler;
            if (handler != null) handler(this, new DeploymentTraceEventArgs(message));
        }
    }
}
