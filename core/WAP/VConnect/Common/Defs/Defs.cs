namespace SelbeLix.WAP.VConnect.Common.Defs
{
    /// <summary>
    /// Names of the resource command files and folders: [app_start_dir]/commands/[connection_type]/commands/[command_name],
    /// as ResourceCommandImporter lays them out.
    /// </summary>
    internal static class Consts
    {
        public const string ResourceCommandsDir = ResourceCommands.ResourceCommandImporter.CommandsDir;
        public const string ResourceCommandDefaultManifestFileName = ResourceCommands.ResourceCommandImporter.ResourceCommandDefaultManifestFileName;
        public const string ResourceCommandPowerShellScriptExtension = ".ps1";
        /// <summary>Files of an imported package searched for a manifest when none has the default name.</summary>
        public const string ResourceCommandAssemblyExtension = "*.json";
    }

    /// <summary>
    /// Messages of the resource command import.
    /// </summary>
    internal static class Msgs
    {
        public const string ErrorMissingResourceCommandManifestFileDefined = "Resource command manifest file not found in the import data: ";
        public const string ErrorConnectionTypesMustBeEqual = "The command package is for connection type {0}, not {1}.";
        public const string ErrorFileAlreadyExists = "A file with this name already exists: ";
        public const string ErrorMissingResourceCommandScriptPath = "No free directory for the resource command was found.";
    }
}
