/*
 * Reads resource command manifests from disk and from raw bytes. LoadDefaultCommandManifests walks
 * a fixed folder layout for two connection types and parses each manifest file with
 * GetResourceCommandManifest. It returns the manifests that parse, with relative script paths made
 * absolute.
 */
using SelbeLix.WAP.VConnect.Public.Contracts;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SelbeLix.WAP.VConnect.Common.ResourceCommands
{
    class ResourceCommandsHelper
    {
        public ResourceCommandsHelper()
        {
        }

        public static List<DataContracts.ResourceCommandManifest> LoadDefaultCommandManifests()
        {
            List<VConnect.DataContracts.ResourceCommandManifest> retVal = new List<DataContracts.ResourceCommandManifest>();

            // Only VCenter and SpfVmCloud are scanned; other connection types get no default
            // commands from this method.
            foreach (ConnectionTypeEnum ct in new ConnectionTypeEnum[] 
                { ConnectionTypeEnum.VCenter, ConnectionTypeEnum.SpfVmCloud })
            {

                var ctcd = new DirectoryInfo(GetCommandsDir(ct.ToString()));

                // A connection type without its commands folder is skipped instead of failing the
                // whole load.
                if (!ctcd.Exists) continue;
                foreach (var commandDir in ctcd.GetDirectories())
                {
                    // Each command directory is searched for the default manifest name only.
                    foreach (var manifestFile in commandDir.GetFiles(Defs.Consts.ResourceCommandDefaultManifestFileName))
                    {
                        var m = GetResourceCommandManifest(File.ReadAllBytes(manifestFile.FullName));
                        if (m != null)
                        {
                            // A relative script path is resolved against the manifest's own
                            // folder; for example, run.ps1 in <cmd> becomes <cmd>/run.ps1. Rooted
                            // paths stay as written.
                            if (m.ScriptPath != null && !Path.IsPathRooted(m.ScriptPath)) m.ScriptPath = Path.Combine(manifestFile.DirectoryName, m.ScriptPath);
                            retVal.Add(m);
                        }
                    }
                }
            }

            return retVal;
        }

        private static string GetCommandsDir(string p)
        {
            // Builds <base>/<ResourceCommandsDir>/<type>/<ResourceCommandsDir>, with the same
            // folder name at both levels.
            return Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, Defs.Consts.ResourceCommandsDir, p, Defs.Consts.ResourceCommandsDir);
        }

        /// <summary>
        /// Returns null instead of throwing when the bytes do not decode or deserialize as a
        /// manifest. This lets callers probe several files and keep the first one that parses.
        /// </summary>
        public static VConnect.DataContracts.ResourceCommandManifest GetResourceCommandManifest(byte[] p)
        {
            VConnect.DataContracts.ResourceCommandManifest retVal = null;
            try
            {
                var jsonString = Encoding.UTF8.GetString(p);
                retVal = JsonConvert.DeserializeObject<VConnect.DataContracts.ResourceCommandManifest>(jsonString);

            }
            catch
            {

            }
            return retVal;
        }
    }
}
