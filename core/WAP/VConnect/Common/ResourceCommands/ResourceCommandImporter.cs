using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts;
using System;
using System.IO;
using System.Linq;

namespace SelbeLix.WAP.VConnect.Common.ResourceCommands
{
    /// <summary>
    /// Unpacks an imported command package into its own directory under the application base path
    /// and builds the matching command input.
    /// </summary>
    class ResourceCommandImporter
    {
        #region defines

        /// <summary>
        /// The resource commands directory name in application start path
        /// </summary>
        public const string CommandsDir = "commands";

        /// <summary>
        /// The resource command manifest file name
        /// </summary>
        public const string ResourceCommandDefaultManifestFileName = "Manifest.json";

        #endregion

        public ResourceCommandImporter()
        {
        }

        /// <summary>
        /// Imports the specified command files and returns the created command on success
        /// </summary>
        /// <param name="p">The command import data.</param>
        /// <returns></returns>
        /// <exception cref="SelbeLixOpError"></exception>
        public static ResourceCommandInput ImportFilesAndGetNewCommand(ResourceCommandImportData p)
        {
            string manifestFileName = null;

            // Locates and parses the manifest and records its file name, so that file is not also
            // written to disk below.
            var manifest = GetManifestFromExportData(p, ref manifestFileName, ResourceCommandImporter.ResourceCommandDefaultManifestFileName);
            if (manifest.ParamDef == null) manifest.ParamDef = new WAP.Common.ParamDef();

            // The manifest's own name is overwritten so the parameter name and label match the
            // name chosen at import.
            manifest.ParamDef.Name = p.Name;
            manifest.ParamDef.Label = p.Name;

            var newResourceCommand = new ResourceCommandInput()
            {
                // display name must match the command name
                ConnectionType = manifest.ConnectionType,
                ConnectionId = p.ConnectionId,
                Type = manifest.Type,
                IsApprovalRequired = manifest.IsApprovalRequired,
                IsAutoDeployOnApproval = manifest.IsAutoDeployOnApproval,
                ResourceType = manifest.ResourceType,
                ResourceStatus = manifest.ResourceStatus,
                DisplayName = p.Name,
                ParamDef = manifest.ParamDef,
                Source = ApiClient.DataContracts.ResourceCommandSource.Import,
                Scope = manifest.Scope,
            };

            // Create a new directory to store the command files in [app_start_dir]/commands/[connection_type]/commands/[command_name]
            var commandDisplayName = GetValidWin32FilePath(p.Name);
            // May return a suffixed directory (for example name_1) when the plain name is already
            // taken.
            var commandDir = CreateCommandDirectory(p.ConnectionType.ToString(), commandDisplayName);

            // store the non-manifest files

            foreach (var f in p.FileContents)
            {
                // Only the file name part is kept, after invalid characters are replaced, so a key
                // holding a path cannot write outside the command directory.
                if (f.Key != manifestFileName) WriteAllBytes(Path.Combine(commandDir, Path.GetFileName( GetValidWin32FilePath(f.Key))), f.Value);
            }

            string scriptFileName;
            // An empty ScriptPath means an inline script, so a file name is built from the command
            // name.
            if (string.IsNullOrEmpty(manifest.ScriptPath))
            {
                // if the manifest points to an inline script, we create a script file name based on the command name
                scriptFileName = commandDisplayName + Defs.Consts.ResourceCommandPowerShellScriptExtension;
            }
            else
            {
                // Only the file name is kept, since the script was written into the command
                // directory above.
                scriptFileName = Path.GetFileName( manifest.ScriptPath);
            }

            // set the new command script path to where the script was saved ([cmd_dir]/[script_file_name])
            newResourceCommand.ScriptPath = Path.Combine(commandDir, scriptFileName);

            // Inline script text is written to the script path; this throws if a package file with
            // the same name was already written there.
            if (!string.IsNullOrEmpty(manifest.ScriptText))
            {
                WriteAllText(newResourceCommand.ScriptPath, manifest.ScriptText);
            }

            return newResourceCommand;
        }

        /// <summary>
        /// Gets the resource manifest from export data.
        /// </summary>
        /// <param name="p">The export data.</param>
        /// <param name="manifestFileName">Name of the manifest file.</param>
        /// <param name="defaultManifestFileName">Default name of the manifest file.</param>
        /// <returns>ResourceCommandManifest.</returns>
        /// <exception cref="SelbeLixOpError">Resource command manifest file not found in the import data.</exception>
        private static ResourceCommandManifest GetManifestFromExportData(ResourceCommandImportData p, ref string manifestFileName, string defaultManifestFileName)
        {
            ResourceCommandManifest retVal = null;

            // A file with the exact default name wins; otherwise the first file with the assembly
            // extension that parses as a manifest is used.
            if (p.FileContents.ContainsKey(defaultManifestFileName))
            {
                // if we have a file with the default name, this must be the manifest
                retVal = ResourceCommandsHelper.GetResourceCommandManifest(p.FileContents[defaultManifestFileName]);
                manifestFileName = defaultManifestFileName;
            }
            else
            {
                // if not, we search through all the files to find one that has a valid manifest
                foreach (var f in p.FileContents.Keys.Where(f => f.ToLowerInvariant().EndsWith(Path.GetExtension(Defs.Consts.ResourceCommandAssemblyExtension))))
                {
                    // try read the resource command manifest from the file
                    retVal = ResourceCommandsHelper.GetResourceCommandManifest(p.FileContents[f]);
                    // Files that fail to parse yield null and the search goes on.
                    if (retVal != null)
                    {
                        // file was a manifest
                        manifestFileName = f;
                        break;
                    }
                }
            }

            // Thrown both when no manifest is found and when the default-named file fails to
            // parse.
            if (retVal == null)
            {
                throw new SelbeLixOpError(Defs.Msgs.ErrorMissingResourceCommandManifestFileDefined + defaultManifestFileName);
            }

            // A package exported for one connection type cannot be imported into another.
            if (retVal.ConnectionType != p.ConnectionType)
            {
                throw new SelbeLixOpError(String.Format(Defs.Msgs.ErrorConnectionTypesMustBeEqual, retVal.ConnectionType, p.ConnectionType));
            }

            return retVal;
        }

        /// <summary>
        /// Gets a valid win32 file path from a resource command name (removes illegal path characters).
        /// </summary>
        /// <param name="rcName">The resource command name.</param>
        /// <returns>string.Valid win32 file path.</returns>
        private static String GetValidWin32FilePath(string rcName)
        {
            // Each invalid character becomes '-', so "a/b" becomes "a-b".
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                rcName = rcName.Replace(c, '-');
            }
            return rcName;
        }

        /// <summary>
        /// Writes the specified text to a file.
        /// </summary>
        /// <param name="filePath">The file path to write to.</param>
        /// <param name="fileData">The file data to write to the file path.</param>
        /// <returns></returns>
        /// <exception cref="SelbeLixOpError">A file with this name already exists</exception>
        private static string WriteAllText(string filePath, string fileData)
        {
            // Existing files are never overwritten; the import fails instead.
            if (File.Exists(filePath))
            {
                throw new SelbeLixOpError(Defs.Msgs.ErrorFileAlreadyExists + filePath);
            }

            File.WriteAllText(filePath, fileData);

            return filePath;
        }

        /// <summary>
        /// Writes the specified data to a file.
        /// </summary>
        /// <param name="filePath">The file path to write to.</param>
        /// <param name="fileData">The file data to write to the file path.</param>
        /// <returns></returns>
        /// <exception cref="SelbeLixOpError">A file with this name already exists</exception>
        private static string WriteAllBytes(string filePath, Byte[] fileData)
        {
            if (File.Exists(filePath))
            {
                throw new SelbeLixOpError(Defs.Msgs.ErrorFileAlreadyExists + filePath);
            }

            File.WriteAllBytes(filePath, fileData);

            return filePath;
        }

        /// <summary>
        /// Creates the resource command directory.
        /// </summary>
        /// <param name="connectionType">Type of the connection.</param>
        /// <param name="commandName">Name of the command.</param>
        /// <returns>string.The path of the created directory</returns>
        private static string CreateCommandDirectory(string connectionType, string commandName)
        {
            string appDir = System.AppDomain.CurrentDomain.BaseDirectory;
            var target = Path.Combine(appDir, CommandsDir, connectionType, CommandsDir, commandName);

            // Tries name, name_1 up to name_999; when all exist it throws.
            int i = 1;
            while (Directory.Exists(target) && i < 1000)
            {
                var target_without_index = commandName + "_" + (i++);
                target = Path.Combine(appDir, CommandsDir, connectionType, CommandsDir, target_without_index);
            }

            if (Directory.Exists(target))
            {
                throw new Exception(Defs.Msgs.ErrorMissingResourceCommandScriptPath);
            }

            Directory.CreateDirectory(target);

            return target;
        }

    }
}
