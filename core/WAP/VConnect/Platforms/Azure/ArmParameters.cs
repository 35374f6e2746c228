/*
 * Holds named parameter values, each wrapped in an object with one string "value" member, and
 * moves the whole set to and from JSON text or files through Json.NET; callers load or build it,
 * adjust entries with AddOrReplace, then serialize.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

namespace SelbeLix.WAP.VConnect.Platforms.Azure
{
    public class ArmParameters : Dictionary<string, Values>
    {
        /// <summary>
        /// An existing key keeps its wrapper and only its value changes, so a Values object fetched
        /// earlier sees the update; a new key gets a fresh wrapper.
        /// </summary>
        public virtual void AddOrReplace(string key, string value)
        {
            if (this.ContainsKey(key))
            {
                this[key].value = value;
            }
            else
            {
                this.Add(key, new Values { value = value });
            }
        }

        public static ArmParameters LoadFromFile(string filePath)
        {
            return LoadFromJson(File.ReadAllText(filePath));
        }

        public static ArmParameters LoadFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArmParameters>(json);
        }

        public string GetJson()
        {
            return (JsonConvert.SerializeObject(this));
        }

        public void SaveJson(string targetFileName)
        {
            File.WriteAllText(targetFileName, GetJson());
        }
    }

    public class Values
    {
        public string value { get; set; }
    }
}
