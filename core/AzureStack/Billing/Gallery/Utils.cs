/*
 * Reads whole text files for the gallery code and turns a missing or unreadable file into an
 * ApplicationException that names the path.
 */
using System;
using System.Web;
using System.IO;
using Microsoft.Azure.Gallery.Packaging;
using System.Net.Http;
using System.Security;
using Newtonsoft.Json;
using Microsoft.Azure.Gallery.Common.Utilities;
using Microsoft.Azure.Gallery.Packaging.Models.Mooncake;
using Microsoft.Azure.Gallery.Packaging.Models;

namespace SelbeLix.AzureStack.Billing.Gallery
{
    internal class Utils
    {
        #region Read files

        public static string ReadFileContents(string baseDir, string fileName)
        {
            return ReadFileContents(Path.Combine(baseDir, fileName));
        }

        public static string ReadFileContents(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                    return File.ReadAllText(filePath);

                // This throw sits inside the try, so the catch below wraps it: a missing file
                // surfaces as "Error reading file in path: ...", with "Couldn't find file in path:
                // ..." as the inner exception.
                throw new ApplicationException("Couldn't find file in path: " + filePath);
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Error reading file in path: " + filePath, ex);
            }
        }

        #endregion
        
    }

}
