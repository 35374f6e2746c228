using System;
using System.IO;

namespace SelbeLix.WAP.VConnect.Common
{
    public class VConnectUtils
    {
        /// <summary>
        /// Writes fileContent to a new timestamped .txt file and never overwrites an existing file.
        /// I/O failures while writing are swallowed, so a call can silently write nothing.
        /// </summary>
        public static void WriteLogFile(string fileName, string fileContent, string logDirectory = null)
        {
            // Down to ticks, e.g. "_2024_01_05_13_07_09_1234567", so two calls rarely produce the
            // same name.
            var curDateTime = DateTime.Now.ToString("_yyyy_MM_dd_HH_mm_ss_fffffff");
            // GetFileName keeps only the last path segment, so a fileName holding directory parts
            // cannot put the file outside logDir.
            var logFileName = Path.GetFileName(string.Format("{0}{1}.txt", fileName, curDateTime));
            var logDir = logDirectory ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
            var logPath = Path.Combine(logDir, logFileName);

            if (!Directory.Exists(logDir))
            {
                Directory.CreateDirectory(logDir);
            }

            var indexNum = 1;
            // Tries suffixes -1 up to -501. If every name is taken, logPath stays on an existing
            // file and the write below is skipped.
            while (File.Exists(logPath) && indexNum <= 501)
            {
                logFileName = Path.GetFileName(string.Format("{0}{1}-{2}.txt", fileName, curDateTime, indexNum));
                logPath = Path.Combine(logDir, logFileName);
                indexNum++;
            }

            try
            {
                // Checked again because another thread may have created the same name since the
                // loop ran.
                if (!File.Exists(logPath))
                {
                    File.WriteAllText(logPath, fileContent);
                }
            }
            catch (IOException)
            {
                // exception can occur when more than one thread is trying to write to a log file, 
                // it is acceptable for file logging to miss some non critical log messages in this scenarios. 
                // those issues should never be thrown back to the client. 
            }
        }
    }
}
