/*
 * Packs one resource command into an in-memory set of named files for zip export: a JSON manifest
 * built from the command, plus its script file when that file exists on disk. Any failure is
 * logged with the full exception. The caller then receives an ApplicationException that carries
 * only the short message.
 */
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;

namespace SelbeLix.WAP.VConnect.Common.ResourceCommands
{
    class ResourceCommandExporter
    {
        public ResourceCommandExporter()
        {
        }

        public static ResourceCommandExportData ExportCommandForZip(IResourceCommandData p)
        {
            ResourceCommandExportData exportData;

            try
            {
                exportData = new ResourceCommandExportData(p.DisplayName);
                var scriptPath = WAP.Common.Utils.GetScriptPath(AppDomain.CurrentDomain.BaseDirectory, p.ScriptPath);

                // Leaving out default-valued properties keeps only the fields that were set;
                // indentation keeps the manifest readable once unpacked.
                JsonSerializerSettings settings = new JsonSerializerSettings()
                {
                    DefaultValueHandling = DefaultValueHandling.Ignore,
                    Formatting = Formatting.Indented
                };

                var manifestData = JsonConvert.SerializeObject(new ResourceCommandManifest(p), settings);

                var manifestBytes = System.Text.Encoding.UTF8.GetBytes(manifestData);
                string manifestFileName = Defs.Consts.ResourceCommandDefaultManifestFileName;

                exportData.FileContents.Add(manifestFileName, manifestBytes);

                // A missing script is not an error; the export then holds the manifest alone.
                if (File.Exists(scriptPath))
                {
                    // Only the file name is kept, so the entry key has no directory part.
                    var scriptFileName = Path.GetFileName(scriptPath);
                    var scriptBytes = File.ReadAllBytes(scriptPath);

                    exportData.FileContents.Add(scriptFileName, scriptBytes);
                }

                return exportData;
            }
            catch (Exception e)
            {
                // e.Message goes into the thrown message, while the full exception text, including
                // its stack trace, goes only to the event log.
                string errorMessage = $"Can`t export resource command (id:{p.CommandId})! ({e.Message})";
                WAP.Common.EventLogLogger.LogError(
                 $"{errorMessage}: {e}");
                throw new ApplicationException(errorMessage);
            }
        }
    }
}
