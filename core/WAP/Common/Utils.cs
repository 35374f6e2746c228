/*
 * Static helpers that read app settings and locate and load script and template files from lookup
 * directories or embedded resources. They also find this machine's IPv4 address and resolve a type
 * by name by scanning the assemblies beside the executing assembly. Script loading tries files on
 * disk first and falls back to a resource named with a namespace prefix. Several lookups return
 * null or an empty string on a miss, while GetAppSetting, GetScriptFileByFullPath, GetScriptFile
 * and GetTypeFromName can throw instead.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace SelbeLix.WAP.Common
{
    public class Utils
    {
        public Utils()
        {
        }

        public static bool IsDemoMode => false;

        /// <summary>
        /// True for text naming a password, secret or secure value (the same words Script keeps
        /// out of script text).
        /// </summary>
        public static bool IsSensitiveInformationKey(string text)
        {
            // The test is a case-insensitive substring match, so "UserPassword" and
            // "isSecureString" both match; text must not be null.
            var lower = text.ToLowerInvariant();
            return lower.Contains("password") || lower.Contains("secure") || lower.Contains("secret");
        }

        /// <summary>
        /// Get value if config setting EnableDebugScriptLogging is set
        /// </summary>
        public static bool IsLogScript
        {
            get
            {
                bool flag;
                // A missing key defaults to "False", and a value that is not a bool leaves flag
                // false after TryParse.
                bool.TryParse(TryGetAppSetting("EnableDebugScriptLogging", "False"), out flag);
                return flag;
            }
        }

        /// <summary>
        /// Gets application setting value from .config file
        /// </summary>
        /// <param name="key">Name of key to get</param>
        /// <param name="defaultValue">Default value to present if key does not exist</param>
        public static string TryGetAppSetting(string key, string defaultValue = null)
        {
            var appSettings = ConfigurationManager.AppSettings;
            // AllKeys.Contains uses the default string comparison, so a key stored with different
            // casing counts as missing. A key present with an empty value returns that empty
            // string, not the default.
            if (appSettings.AllKeys.Contains(key))
            {
                return appSettings[key];
            }
            return defaultValue;
        }

        /// <summary>
        /// Asserts presence of aplication setting in .config file and returns its value
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetAppSetting(string key)
        {
            // Only a missing key fails here; an empty value is returned as is.
            var value = TryGetAppSetting(key);
            if (value == null)
            {
                var msg = "Error retrieving appSetting value for: " + key +
                          " - please check presence of the value in application's .config file. ";
                EventLogLogger.LogError(msg);
                throw new ConfigurationErrorsException(msg);
            }
            return value;
        }

        /// <summary>
        /// Get script resource per resource name from embedded resource library
        /// </summary>
        /// <param name="assembly">assemby containing resources</param>
        /// <param name="resourceName">resource name</param>
        /// <returns></returns>
        public static IEnumerable<string> GetAssemblyResourceAsText(Assembly assembly, string resourceName)
        {
            // Any failure returns null instead of throwing, including a missing resource, where
            // the null stream makes the StreamReader constructor throw, or a read error.
            try
            {
                List<string> lines = new List<string>();
                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                using (StreamReader streamReader = new StreamReader(stream))
                {
                    string readLine;
                    while ((readLine = streamReader.ReadLine()) != null)
                    {
                        lines.Add(readLine);
                    }
                    // The lines are fully read before the return, so they stay usable after the
                    // stream is closed.
                    return lines;
                }
            }
            catch (Exception)

            {

                return null;
            }
        }


        /// <summary>
        /// Get category workflow from file (used for debugging new perspectives - operation temnplate files are deployed with agent)
        /// </summary>
        /// <param name="fileName">file name</param>
        /// <param name="lookupPaths">directories to look for operation templates</param>
        /// <returns></returns>
        public static string GetOperationTemplateFromFile(string fileName, string baseDir, string[] lookupPaths,
            string subLookupPath = null)
        {
            string operationTemplatePath;
            // Returns null when no lookup directory holds the file; otherwise returns the full
            // text of the first match.
            if (!ValidateIfFileExists(fileName, baseDir, lookupPaths, subLookupPath, out operationTemplatePath))
                return null;
            return File.ReadAllText(operationTemplatePath);
        }


        /// <summary>
        /// Tries baseDir/lookupPath[/subLookupPath]/fileName for each lookup path in order and
        /// stops at the first file that exists. For example, baseDir "C:\a", lookups ["x","y"] and
        /// sub "s" try C:\a\x\s\f, then C:\a\y\s\f. On a miss the out path holds the last path
        /// tried, or an empty string when lookupPaths is empty.
        /// </summary>
        public static bool ValidateIfFileExists(string fileName, string baseDir, string[] lookupPaths,
            string subLookupPath, out string scriptletPath)
        {
            scriptletPath = string.Empty;
            foreach (var lookupPath in lookupPaths)
            {
                if (string.IsNullOrEmpty(subLookupPath))
                {
                    scriptletPath = Path.Combine(baseDir, lookupPath, fileName);
                }
                else
                {
                    scriptletPath = Path.Combine(baseDir, lookupPath, subLookupPath, fileName);
                }
                if (File.Exists(scriptletPath))
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Disk lookups come first and ignore any sub-path. When no file exists, the skip flag
        /// returns null; otherwise the name becomes a resource name in the given assembly.
        /// </summary>
        public static IEnumerable<string> GetScriptFile(string fileName, string baseDir, string[] lookupPaths,
            string scriptNamespace, Assembly assembly, out string filePathOut, bool isSkipIfFileNotExist)
        {
            foreach (var lookupPath in lookupPaths)
            {
                var scriptPath = Path.Combine(baseDir, lookupPath, fileName);

                if (File.Exists(scriptPath))
                {
                    filePathOut = scriptPath;
                    return File.ReadAllLines(scriptPath);
                }

            }

            if (isSkipIfFileNotExist)
            {
                filePathOut = fileName;
                return null;
            }

            try
            {
                filePathOut = fileName;
                fileName = fileName.Trim();
                // A leading "./" is removed before the prefix is added, so scriptNamespace "N"
                // with "./run.ps1" gives resource "N.run.ps1".
                if (fileName.StartsWith("./"))
                    fileName = fileName.Substring(2);

                fileName = $"{scriptNamespace}.{fileName}";

                // GetAssemblyResourceAsText returns null instead of throwing, so a missing
                // resource reaches the caller as null; the surrounding catch only covers failures
                // before this call.
                return GetAssemblyResourceAsText(assembly, fileName);
            }
            catch (Exception)
            {
                throw new ApplicationException("Cannot open script in resources: " + fileName);
            }
        }

        /// <summary>
        /// Copies the rest of the stream in 1024-byte chunks until Read returns 0; the input stream
        /// is not disposed here.
        /// </summary>
        public static byte[] ReadFully(Stream input)
        {
            byte[] buffer = new byte[1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Resolves the path the same way as GetScriptPath.
        /// </summary>
        public static bool IsScriptFileExist(string baseDir, string scriptPath)
        {
            var path = GetScriptPath(baseDir, scriptPath);
            return File.Exists(path);
        }

        /// <summary>
        /// A relative path resolves against baseDir. A missing file throws ApplicationException by
        /// default, or returns null when isThrowOnNotFound is false.
        /// </summary>
        public static IEnumerable<string> GetScriptFileByFullPath(string baseDir, string scriptPath, bool isThrowOnNotFound = true)
        {
            var fullPath = GetScriptPath(baseDir, scriptPath);

            if (File.Exists(fullPath))
            {
                return File.ReadAllLines(fullPath);
            }

            if (isThrowOnNotFound)
            {
                throw new ApplicationException("Cannot open script in resources: " + scriptPath);
            }
            return null;
        }

        /// <summary>
        /// A rooted path is used unchanged; any other path is combined with baseDir, so "C:\app"
        /// and "scripts\a.ps1" give "C:\app\scripts\a.ps1".
        /// </summary>
        public static string GetScriptPath(string baseDir, string scriptPath)
        {
            var fullpath = scriptPath;
            if (!Path.IsPathRooted(scriptPath))
            {
                fullpath = Path.Combine(baseDir, scriptPath);
            }
            return fullpath;
        }

        /// <summary>
        /// Returns the first IPv4 unicast address in interface enumeration order, or an empty
        /// string when there is none. Interface status and type are not checked, so a loopback
        /// address counts too.
        /// </summary>
        public static string GetMachineIPAddressUsingNICs()
        {
            foreach (NetworkInterface netInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation ip in netInterface.GetIPProperties().UnicastAddresses)
                {
                    if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        return ip.Address.ToString();
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Resolves this host's own name through DNS and takes the first IPv4 address in the list,
        /// or returns an empty string when there is none. A failed DNS lookup propagates as an
        /// exception.
        /// </summary>
        public static string GetMachineIPAddressUsingDNS()
        {
            IPHostEntry host;
            host = Dns.GetHostEntry(Dns.GetHostName());
            var ip = host.AddressList.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            if (ip != null)
            {
                return ip.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Tries Type.GetType first, then loads each file in the executing assembly's directory,
        /// skipping excluded prefixes and names not ending in assemblyNameEndsWith. With
        /// assignableFromType set, it matches any type assignable to it and ignores typeName;
        /// otherwise it matches on full name. The first file with exactly one match wins, and a
        /// file with two or more matches throws.
        /// </summary>
        public static Type GetTypeFromName(string typeName, Type assignableFromType = null, string assemblyNameEndsWith = null)
            // Finds type by assignable from type (minus subset of MS types)
        {
            var type = Type.GetType(typeName, false);
            if (type != null) return type;

            var excluded = new[] { "Microsoft.","System.Security.Cryptography.","System.Collections.","System.Globalization.", "System.Threading.", "System.IO.", "System.Resources.", "System.Reflection.", "System.Text.", "System.Security.", "System.Runtime.", "System.Net.", "System.Linq.", "System.Data.", "System.Configuration.", "System.Web."  };
            var binDirectory = new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase)).LocalPath;
            var files = Directory.GetFiles(binDirectory);
            foreach (var file in files)
            {
                var fileNameWithoutExt = Path.GetFileNameWithoutExtension(file);
                // Prefixes are compared case-sensitively against the file name without extension,
                // so System.Net.Http is skipped but System is not.
                if (excluded.Any(el => fileNameWithoutExt.StartsWith(el))) continue;
                IEnumerable<Type> t =null;
                if (!string.IsNullOrEmpty(assemblyNameEndsWith) && !Path.GetFileNameWithoutExtension(file).EndsWith(assemblyNameEndsWith,StringComparison.OrdinalIgnoreCase))
                    continue;
                Assembly assembly;
                
                try
                {
                    // Files that are not loadable assemblies throw here and are skipped.
                    assembly = Assembly.LoadFrom(file);
                }
                catch (Exception )
                {
                    continue;
                }
                // Unlike LoadFrom, a GetTypes failure is not caught and propagates to the caller.
                if (assignableFromType != null)
                    t = assembly.GetTypes().Where(el => assignableFromType.IsAssignableFrom(el));
                else
                    t = assembly.GetTypes().Where(el => el.FullName.Equals(typeName));
                if (t != null)
                {
                    var l = t.ToList();
                    if (l.Count > 0)
                    {
                        if (l.Count > 1)
                            throw new Exception($"Type name '{typeName}' is Ambigious for {file}");
                        return l.Single();
                    }
                }
            }
            // type is still null at this point, so a miss returns null.
            return type;
        }


    }
}
