/*
 * Reflection helpers and lookup utilities. ObjectParser copies an object's public read-write
 * properties to and from a name-to-string dictionary. Utils reads appSettings values and loads
 * script text. Script text comes from the first lookup path under a base directory that holds the
 * file, or else from an assembly manifest resource named "namespace.fileName". Utils also finds an
 * IPv4 address for the machine, either from the network adapters or from DNS.
 */
using System;
using System.Configuration;
using System.Linq;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using System.Reflection;
using SelbeLix.WAP.Common.PowerShell;

namespace SelbeLix.WAP.Common
{
    public static class ObjectParser
    {
        /// <summary>
        /// Returns false if any read-write property has no matching key; such properties keep their
        /// current value. Only string, bool, int, long and decimal properties are assigned; a key
        /// for any other type counts as present but is ignored.
        /// </summary>
        public static bool SetPropertiesFromDict(object obj, Dictionary<string, string> settingsIn)
        {
            bool allPresent = true;

            // Keys are matched to property names exactly, using the dictionary's own comparer.
            var propertyInfos = GetReadWriteProperties(obj.GetType());
            foreach (var propInfo in propertyInfos)
            {
                var type = propInfo.PropertyType;
                var name = propInfo.Name;

                if (!settingsIn.ContainsKey(name))
                {
                    allPresent = false;
                    continue;
                }
                string settingValueInText = settingsIn[name];

                // basic implementation witout converter/converter attributes etc
                if (type == typeof(string))
                {
                    propInfo.SetValue(obj, settingValueInText);
                }
                else if (type == typeof(bool))
                {
                    bool parsed;
                    // A failed TryParse leaves parsed at its default, so text that does not parse
                    // still overwrites the property. For example, {"Port":"abc"} sets an int Port
                    // to 0.
                    bool.TryParse(settingValueInText, out parsed);
                    propInfo.SetValue(obj, parsed);
                }
                else if (type == typeof(int))
                {
                    int parsed;
                    int.TryParse(settingValueInText, out parsed);
                    propInfo.SetValue(obj, parsed);
                }
                else if (type == typeof(long))
                {
                    long parsed;
                    long.TryParse(settingValueInText, out parsed);
                    propInfo.SetValue(obj, parsed);
                }
                else if (type == typeof(decimal))
                {
                    decimal parsed;
                    decimal.TryParse(settingValueInText, out parsed);
                    propInfo.SetValue(obj, parsed);
                }
            }

            return allPresent;
        }

        /// <summary>
        /// Produces the inverse of SetPropertiesFromDict. Null property values, and values whose
        /// ToString throws, are stored as null entries rather than being left out.
        /// </summary>
        public static Dictionary<string, string> GetPropertiesAsDict(object obj)
        {
            Dictionary<string, string> settings = new Dictionary<string, string>();

            var propertyInfos = GetReadWriteProperties(obj.GetType());
            foreach (var propInfo in propertyInfos)
            {
                var name = propInfo.Name;
                var valObj = propInfo.GetValue(obj);
                string settingValueInText = null;
                if (valObj != null)
                {
                    try
                    {
                        settingValueInText = valObj.ToString();
                    }
                    catch (Exception)
                    {
                    }
                }
                settings.Add(name, settingValueInText);
            }

            return settings;
        }

        /// <summary>
        /// Only public instance properties with both a getter and a setter are used, so the reading
        /// and writing sides see the same set.
        /// </summary>
        private static IEnumerable<PropertyInfo> GetReadWriteProperties(Type type)
        {
            var props = type.GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.CanRead && p.CanWrite);
            return props;
        }
    }

    public class Utils
    {
        /// <summary>
        /// Returns false in every case.
        /// </summary>
        public static bool IsDemoMode
        {
            get
            {
                var isDemo = false;
                return isDemo;
            }
        }

        public static string TryGetAppSetting(string key, string defaultValue = null)
        {
            var appSettings = System.Configuration.ConfigurationManager.AppSettings;
            // A key that is present but has an empty value returns "", not defaultValue.
            if (appSettings.AllKeys.Contains(key))
            {
                return appSettings[key];
            }
            return defaultValue;
        }


        /// <summary>
        /// Only an absent key is treated as missing; an empty value is returned as is. A missing
        /// key is logged to the event log and then thrown as a ConfigurationException.
        /// </summary>
        public static string GetAppSetting(string key)
        {
            string setting = TryGetAppSetting(key, null);
            if (setting == null)
            {
                string message = "Missing configuration setting in Web.config <appSettings>: " + key + ". Please fix.";
                EventLogLogger.LogError(message);
                throw new System.Configuration.ConfigurationException(message);
            }
            return setting;
        }

        /// <summary>
        /// GetManifestResourceStream returns null for an unknown name, which makes the StreamReader
        /// constructor throw. The catch turns this into a null return, so callers must check for
        /// null instead of catching.
        /// </summary>
        public static IEnumerable<string> GetAssemblyResourceAsText(Assembly assembly, string resourceName)
        {
            try
            {
                List<string> lines = new List<string>();
                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                using (StreamReader reader = new StreamReader(stream))
                {
                    string line = null;
                    while ((line = reader.ReadLine()) != null)
                    {
                        lines.Add(line);
                    }
                    return lines;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Lookup paths are tried in array order and the first existing file wins. Returns null if
        /// none exists; there is no resource fallback here.
        /// </summary>
        public static string GetOperationTemplateFromFile(string fileName, string baseDir, string[] lookupPaths)
        {
            foreach (var lookupPath in lookupPaths)
            {
                var fullPath = Path.Combine(baseDir, lookupPath, fileName);
                if (File.Exists(fullPath))
                {
                    var text = File.ReadAllText(fullPath);
                    return text;
                }
            }
            return null;
        }

        /// <summary>
        /// filePathOut receives the full path on disk. On the fallback paths it receives the bare
        /// fileName as passed in. With isSkipIfFileNotExist the resource fallback is skipped and
        /// null is returned.
        /// </summary>
        public static IEnumerable<string> GetScriptFile(string fileName, string baseDir, string[] lookupPaths, string scriptNamespace, Assembly assembly, out string filePathOut, bool isSkipIfFileNotExist)
        {
            foreach (var lookupPath in lookupPaths)
            {
                var fullPath = Path.Combine(baseDir, lookupPath, fileName);
                if (File.Exists(fullPath))
                {
                    filePathOut = fullPath;
                    var scriptText = File.ReadAllLines(fullPath);
                    return scriptText;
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
                // A leading ".\" is removed so that a relative reference maps to a resource name.
                // For example, ".\Common.ps1" with namespace "X.Scripts" becomes
                // "X.Scripts.Common.ps1".
                if (fileName.StartsWith(@".\"))
                {
                    fileName = fileName.Substring(2);
                }
                fileName = string.Format("{0}.{1}", scriptNamespace, fileName);
                // A missing resource yields null here, not the ApplicationException below.
                var scriptText = GetAssemblyResourceAsText(assembly, fileName);
                return scriptText;
            }
            catch (Exception)
            {
                throw new ApplicationException("Couldn't find script file: " + fileName);
            }
        }

        /// <summary>
        /// Combines baseDir with scriptPath directly, without lookup paths. If scriptPath is
        /// rooted, Path.Combine returns it unchanged.
        /// </summary>
        public static bool IsScriptFileExist(string baseDir, string scriptPath)
        {
            var fullPath = Path.Combine(baseDir, scriptPath);
            return File.Exists(fullPath);
        }

        public static IEnumerable<string> GetScriptFileByFullPath(string baseDir, string scriptPath, bool isThrowOnNotFound = true)
        {
            var fullPath = Path.Combine(baseDir, scriptPath);
            if (File.Exists(fullPath))
            {
                var scriptText = File.ReadAllLines(fullPath);
                return scriptText;
            }
            if (isThrowOnNotFound)
            {
                throw new ApplicationException("Couldn't find script file in path: " + scriptPath);
            }
            return null;
        }

        /// <summary>
        /// Returns the first IPv4 unicast address in adapter enumeration order. Adapters are not
        /// filtered by status or type. Returns "" if no IPv4 address exists.
        /// </summary>
        public static string GetMachineIPAddressUsingNICs()
        {
            foreach (System.Net.NetworkInformation.NetworkInterface adapter in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (System.Net.NetworkInformation.UnicastIPAddressInformation ip in adapter.GetIPProperties().UnicastAddresses)
                {
                    if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        string ipAddress = ip.Address.ToString();
                        return ipAddress;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Resolves the local host name and returns its first IPv4 address, or "" if it has none.
        /// </summary>
        public static string GetMachineIPAddressUsingDNS()
        {
            string hostName = System.Net.Dns.GetHostName();
            var addresss = System.Net.Dns.GetHostEntry(hostName).AddressList;
            var ipAddress = addresss.FirstOrDefault(ip => ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
            if (ipAddress != null)
            {
                return ipAddress.ToString();
            }
            return "";
        }
    }
}
