using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.Api.Backups
{
    /// <summary>
    /// The base class for all Vconnect Api backup command calls
    /// </summary>
    public abstract class BackupCommandBase : FileBasedScript
    {
        /// <summary>
        /// Gets the complete list of possible paths to the folder where the scriptlet for this command is supposed to live
        /// </summary>
        protected override string[] ScriptLookupPaths
        {
            // The backup subfolder is tried before the general scriptlet folder. A new array is
            // returned on each access.
            get { return new []{@"Scriptlets\Backups", @"Scriptlets"}; }
        }

        /// <summary>
        /// Gets the fully qualified namespace including the assembly name for the location of this scriptlet
        /// </summary>
        protected override string ScriptNamespace
        {
            // This must match the embedded location of the backup scriptlets.
            get { return string.Format("{0}.{1}", "SelbeLix.WAP.VConnect.ScriptExtensions", "Backups.Scriptlets"); }
        }
    }
}
