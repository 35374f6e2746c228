/*
 * Deploys a Web Deploy package to a single site that is described by publish settings XML. If the
 * source is an http(s) URL, the package is first downloaded into the application's App_Data folder
 * and reused on later calls. Afterwards the change counts from the summary are reported, and any
 * exception is reported and then rethrown unchanged.
 */
using DeploymentObjects;
using Microsoft.Web.Deployment;
using System;
using System.IO;
using System.Linq;
using System.Net;
namespace SelbeLix.WAP.VConnect.Platforms.WapWebsites
{
    public class WebDeployUtil
    {

        public static DeploymentChangeSummary Deploy(DeploymentArgs command)
        {
            try
            {
                var pkgPath = command.SourcePath;

                // If it's URL, download it to App_Data locally.
                if (command.SourcePath.StartsWith("http"))
                {
                    var url = new Uri(command.SourcePath);
                    pkgPath = url.Segments.Last();
                    var appDataDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data"));
                    pkgPath = Path.GetFullPath(Path.Combine(appDataDir, pkgPath));
                    // The resolved path must lie inside App_Data. A URL ending in '/' has '/' as
                    // its last segment, which Path.Combine treats as rooted, so the path leaves
                    // App_Data and the method throws.
                    if (!pkgPath.StartsWith(appDataDir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new InvalidOperationException(string.Format("Package URL '{0}' does not name a file.", command.SourcePath));
                    }

                    // A file that already exists under that name is used without downloading it
                    // again.
                    if (!File.Exists(pkgPath))
                    {
                        var wc = new WebClient();
                        wc.Headers.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/46.0.2490.33 Safari/537.36");
                        wc.DownloadFile(command.SourcePath, pkgPath);
                    }
                }

                // Deploy the content
                var helper = new WebDeployHelper();
                helper.DeploymentTraceEventHandler += Trace;

                WriteLine(string.Format("Starting deployment. Package: {0}", pkgPath));
                // DeleteExistingFiles is passed negated, so the argument in this position has the
                // opposite sense to the flag.
                var result = helper.DeployContentToOneSite(
                    pkgPath,
                    command.PublishSettingsXml,
                    command.Password,
                    command.AllowUntrusted,
                    !command.DeleteExistingFiles,
                    command.TraceLevel,
                    command.WhatIf,
                    command.TargetPath,
                    command.UseChecksum
                    );

                WriteLine("BytesCopied: {0}", result.BytesCopied);
                WriteLine("Added: {0}", result.ObjectsAdded);
                WriteLine("Updated: {0}", result.ObjectsUpdated);
                WriteLine("Deleted: {0}", result.ObjectsDeleted);
                WriteLine("Errors: {0}", result.Errors);
                WriteLine("Warnings: {0}", result.Warnings);
                WriteLine("Total changes: {0}", result.TotalChanges);

                return result;
            }
            catch (Exception ex)
            {
                WriteLine("Deployment failed: {0}", ex.Message);
                // A bare throw rethrows the original exception and keeps its stack trace for the
                // caller.
                throw;
            }
        }

        static void Trace(object sender, DeploymentTraceEventArgs e)
        {
        }

        static void WriteLine(string message, params object[] args)
        {
        }
    }

}
