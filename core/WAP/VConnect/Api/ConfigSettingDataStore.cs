/*
 * Stores ConfigSetting entries keyed by Name in a file-backed data store, with one shared instance
 * that is created lazily and can be replaced. Lookups and deletes match on Name only. Delete works
 * on the inherited cache and saves it while holding that cache's lock. Per-request settings come
 * from HttpContext items, and a separate static lookup returns the stored entry named "default".
 */
using SelbeLix.WAP.Common;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web;

namespace SelbeLix.WAP.VConnect.Api
{
    public class ConfigSettingDataStore : FileDataStore<ConfigSetting>
    {
        private static readonly object _loadLock = new object();
        private static ConfigSettingDataStore _singletonData;

        /// <summary>
        /// Relative path handed to the base store through DataStoreFileName; the setter allows a
        /// different file per instance.
        /// </summary>
        private string _dataStoreFileName = @"bin\ConfigDataStore.xml";
        private bool? _isAllowDefaultConfigSetting;

        public ConfigSettingDataStore()
        {
        }

        /// <summary>
        /// Double-checked locking: the outer check skips the lock once the instance exists, and the
        /// inner check stops two threads that both saw null from each creating an instance.
        /// </summary>
        public static ConfigSettingDataStore Data
        {
            get
            {
                if (_singletonData == null)
                {
                    lock (_loadLock)
                    {
                        if (_singletonData == null)
                        {
                            _singletonData = new ConfigSettingDataStore();
                        }
                    }
                }
                return _singletonData;
            }
        }

        public override string DataStoreFileName
        {
            get { return _dataStoreFileName; }
            set { _dataStoreFileName = value; }
        }

        #region Custom Methods
        /// <summary>
        /// Matching uses case-sensitive string equality on Name, and the first match wins, so of
        /// two entries with the same name only the earlier one is found.
        /// </summary>
        public override ConfigSetting Find(List<ConfigSetting> entities, ConfigSetting c)
        {
            return entities.FirstOrDefault(q => q.Name == c.Name);
        }

        public override ConfigSetting FindWithId(List<ConfigSetting> entities, string name)
        {
            return entities.FirstOrDefault(q => q.Name == name);
        }

        /// <summary>
        /// The id is treated as a Name. Find, remove and save run under one lock so the cache
        /// cannot change in between; an unknown name throws a 404 HttpException and nothing is
        /// saved.
        /// </summary>
        public override void Delete(string id)
        {
            lock (_cacheLock)
            {
                var conf = FindWithId(_cache, id);
                if (conf == null)
                {
                    throw new HttpException(404, "Entity Not Found");
                }
                _cache.Remove(conf);
                SaveData();
            }
        }

        public bool IsAllowDefaultConfigSetting
        {
            get
            {
                // Read once per instance; a missing or unparsable app setting leaves bFlag false.
                // Refresh builds a new instance, so the value is read again after that.
                if (!_isAllowDefaultConfigSetting.HasValue)
                {
                    bool bFlag;
                    Boolean.TryParse(ConfigurationManager.AppSettings["IsAllowDefaultConfigSetting"], out bFlag);
                    _isAllowDefaultConfigSetting = bFlag;
                }
                return _isAllowDefaultConfigSetting.Value;
            }
        }

        public ConfigSetting Default
        {
            get
            {
                // Only the per-request "ConfigSetting" item is consulted; outside a request, or
                // when the item is absent or of another type, the result is null, with no fallback
                // to the stored "default" entry.
                if (HttpContext.Current != null)
                {
                    var defaultConfigSetting = HttpContext.Current.Items["ConfigSetting"] as ConfigSetting;
                    if (defaultConfigSetting != null)
                    {
                        return defaultConfigSetting;
                    }
                }
                return null;
            }
        }

        public static ConfigSetting GetDefaultConfigSetting()
        {
            // Searches the current instance's contents for the entry literally named "default";
            // null if there is none.
            return Data.Get().FirstOrDefault(q => q.Name == "default");
        }

        public static void Refresh()
        {
            // Uses the same lock as creation; callers still holding the old instance keep using
            // it.
            lock (_loadLock)
            {
                _singletonData = new ConfigSettingDataStore();
            }
        }

        #endregion
    }
}
