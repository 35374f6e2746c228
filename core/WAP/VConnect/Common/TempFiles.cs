namespace SelbeLix.WAP.VConnect.Common
{
    /// <summary>
    /// Folder names for temporary files (ExecuteScriptJob writes the edited script text
    /// under UploadedProcess\Temp before running it).
    /// </summary>
    public static class TempFiles
    {
        public const string TempUploadedProcessFilesFolder = "Temp";
    }
}
