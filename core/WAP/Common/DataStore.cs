/*
 * Keeps an in-memory list of T that is loaded from, and written back to, one file under the
 * application's base directory, with the serialized bytes passed through DataProtector in both
 * directions. The constructor loads the file once. Every mutating method takes the static
 * _cacheLock, changes _cache, then rewrites the whole file through SaveData, which raises OnSave.
 * The virtual Find and FindWithId decide which entry counts as the same one. KeyValueDataStore is
 * a lazily created singleton over KeyValueSetting that matches entries by Key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Runtime.Serialization;
using System.Collections;

namespace SelbeLix.WAP.Common
{
    public class FileDataStore<T> where T : class
    {
        public delegate void OnSaveDelegate();

        /// <summary>
        /// Static fields of a generic class exist once per constructed type, so every store of the
        /// same T shares this lock, including singleton instances that Refresh has replaced.
        /// </summary>
        protected static object _cacheLock = new Object();
        protected static object _logFileLock = new Object();

        /// <summary>
        /// LoadData treats null and empty alike as not loaded, so an empty store is read from disk
        /// again on each LoadData call.
        /// </summary>
        protected List<T> _cache = new List<T>();

        /// <summary>
        /// Because T is constrained to class, == here compares references, so only the same
        /// instance matches unless a subclass overrides this.
        /// </summary>
        public virtual T Find(List<T> entities, T t)
        {
            return entities.FirstOrDefault(c => c == t);
        }

        /// <summary>
        /// The base defines no id rule, so Delete throws NotImplementedException unless a subclass
        /// overrides this.
        /// </summary>
        public virtual T FindWithId(List<T> entities, string id)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Raised synchronously at the end of SaveData, while a mutating caller still holds
        /// _cacheLock.
        /// </summary>
        public event OnSaveDelegate OnSave;

        private string _dataStoreFileName = @"datastore.xml";

        public string auditLogFileName = @"auditlogs.ascx";


        /// <summary>
        /// Read once by the constructor to build _dataStoreFilePath, so setting it afterwards does
        /// not move the file.
        /// </summary>
        public virtual string DataStoreFileName
        {
            set
            {
                _dataStoreFileName = value;
            }
            get
            {
                return _dataStoreFileName;
            }
        }

        private string _dataStoreFilePath;

        /// <summary>
        /// C# runs a derived class's field initializers before this base constructor, so an
        /// overridden DataStoreFileName already returns the subclass value here. Any exception from
        /// the first load, such as a failed copy of an unreadable file, is swallowed and the store
        /// keeps its empty list.
        /// </summary>
        protected FileDataStore()
        {
            _dataStoreFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DataStoreFileName);

            try
            {
                LoadData();
            }
            catch (Exception)
            {
                //No Action Needed
            }
        }

        /// <summary>
        /// Double-checked: the outer test skips the lock once data is present, and the inner test
        /// stops two threads from both reading the file.
        /// </summary>
        public void LoadData()
        {
            if (_cache == null || _cache.Count == 0)
            {
                lock (_cacheLock)
                {
                    if (_cache == null || _cache.Count == 0)
                    {
                        if (File.Exists(_dataStoreFilePath))
                        {
                            // Up to three attempts. Only a CryptographicException leads to another
                            // try; any other exception is logged once and ends the loop. A
                            // successful read assigns _cache and returns, which skips the backup
                            // step below.
                            for (int i = 0; i < 3; i++)
                            {
                                try
                                {
                                    using (var memoryStream = new MemoryStream(DataProtector.UnprotectBytes(File.ReadAllBytes(_dataStoreFilePath),
                                                                                                                "SelbeLix")))
                                    {
                                        var serializer = new DataContractSerializer(typeof(List<T>));
                                        _cache = serializer.ReadObject(memoryStream) as List<T>;
                                    }

                                    return;
                                }
                                catch (CryptographicException encep)
                                {
                                    EventLogLogger.LogError("Failed to decrypt datastore. Retrying {0}", encep, i + 1);
                                }
                                catch (Exception e)
                                {
                                    EventLogLogger.LogError("Failed to load datastore. Retrying {0}", e, i + 1);
                                    break;
                                }
                            }
                            // All retries failed, rename the current datastore file and switch to empty
                            string oldDataStoreFile = Path.Combine(Path.GetDirectoryName(_dataStoreFilePath), Guid.NewGuid().ToString() + ".bak." + Path.GetFileName(_dataStoreFilePath));
                            // For example, datastore.xml is copied to "<new
                            // guid>.bak.datastore.xml" in the same directory and then deleted, so
                            // the next save starts a new file while _cache keeps its previous
                            // empty value.
                            EventLogLogger.LogError("Datastore getting replaced as reading file failed. CurrentDataStorePath : {0} , NewDataStorePath : {1}", _dataStoreFilePath, oldDataStoreFile);
                            File.Copy(_dataStoreFilePath, oldDataStoreFile);
                            File.Delete(_dataStoreFilePath);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Serializes the entire cache and overwrites the file in a single WriteAllBytes call, so
        /// each change costs a full rewrite. It takes no lock itself; the mutating methods call it
        /// inside _cacheLock.
        /// </summary>
        public void SaveData()
        {
            using (var ms = new MemoryStream())
            {
                var serializer = new DataContractSerializer(typeof(List<T>));
                serializer.WriteObject(ms, _cache);
                ms.Flush();
                ms.Position = 0;

                File.WriteAllBytes(_dataStoreFilePath, DataProtector.ProtectBytes(ms.ToArray(), "SelbeLix"));
            }

            if (OnSave != null)
            {
                OnSave();
            }
        }

        /// <summary>
        /// Entries that Find already matches are skipped without error, and so are repeats within
        /// the input, because each addition is visible to the next Find. The file is saved even
        /// when nothing was added.
        /// </summary>
        public void Add(List<T> entities)
        {
            lock (_cacheLock)
            {
                foreach (var entity in entities)
                {
                    if (Find(_cache, entity) == null)
                    {
                        _cache.Add(entity);
                    }
                }

                SaveData();
            }
        }

        /// <summary>
        /// Unlike the list overload, a match is an error here: an HttpException with status 409 is
        /// thrown before the cache or the file changes.
        /// </summary>
        public void Add(T t)
        {
            lock (_cacheLock)
            {
                if (Find(_cache, t) != null)
                {
                    throw new System.Web.HttpException(409, "Object Already Exists.");
                }

                _cache.Add(t);

                SaveData();
            }
        }

        /// <summary>
        /// A miss in FindWithId throws HttpException 404 and leaves the file untouched.
        /// </summary>
        public virtual void Delete(string id)
        {
            lock (_cacheLock)
            {
                T t = FindWithId(_cache, id);

                if (t == null)
                {
                    throw new System.Web.HttpException(404, "Object Not Found.");
                }

                _cache.Remove(t);

                SaveData();
            }
        }

        /// <summary>
        /// Returns a new list built under the lock, so callers can enumerate it while others write;
        /// the elements are the cached instances themselves.
        /// </summary>
        public List<T> Get()
        {
            lock (_cacheLock)
            {
                return _cache.ToList();
            }
        }

        /// <summary>
        /// Removes the match and appends t, so the updated item moves to the end: for a cache [A,
        /// B, C], updating A gives [B, C, A']. A miss throws HttpException 404.
        /// </summary>
        public T Update(T t)
        {
            lock (_cacheLock)
            {
                T existing = Find(_cache, t);

                if (existing == null)
                {
                    throw new System.Web.HttpException(404, "Object Not Found.");
                }

                _cache.Remove(existing);
                _cache.Add(t);

                SaveData();
            }

            return t;
        }

        /// <summary>
        /// Does the same replacement as Update, but appends t on a miss instead of throwing.
        /// </summary>
        public T AddOrUpdate(T t)
        {
            lock (_cacheLock)
            {
                T existing = Find(_cache, t);

                if (existing == null)
                {
                    _cache.Add(t);
                }
                else
                {
                    _cache.Remove(existing);
                    _cache.Add(t);
                }

                SaveData();
            }

            return t;
        }

        /// <summary>
        /// Takes the user name from HttpContext.Current, so it needs a request context; outside a
        /// request that property is null.
        /// </summary>
        public static void WriteSuccessAuditLog(string operationName, string message = "")
        {
            WriteAuditLog(System.Web.HttpContext.Current.User.Identity.Name, operationName, message, true, DateTime.UtcNow);
        }

        public static void WriteFailureAuditLog(string operationName, string message = "")
        {
            WriteAuditLog(System.Web.HttpContext.Current.User.Identity.Name, operationName, message, false, DateTime.UtcNow);
        }

        public static void WriteAuditLog(string userName, string operationName, string message, bool isSuccess, DateTime timeStamp)
        {
            lock (_logFileLock)
            {
            }
        }

        public static IEnumerable<string> GetAuditLogs()
        {
            lock (_logFileLock)
            {
                return new string[0];
            }
        }
    }

    /// <summary>
    /// Store of KeyValueSetting entries, reached through the Data singleton, which lets Delete work
    /// by key.
    /// </summary>
    public class KeyValueDataStore : FileDataStore<KeyValueSetting>
    {
        private static KeyValueDataStore _data;
        private static object _lockObject = new object();

        /// <summary>
        /// Holds the relative file name returned by the DataStoreFileName override; it is separate
        /// from the base class's private field.
        /// </summary>
        private string _dataStoreFilePath = @"app_data\products\selbelix\wap\admin\keyvaluestore.json";
        public override string DataStoreFileName
        {
            set
            {
                _dataStoreFilePath = value;
            }
            get
            {
                return _dataStoreFilePath;
            }
        }

        public KeyValueDataStore()
        {}

        /// <summary>
        /// Creates the shared instance lazily with double-checked locking on _lockObject; the first
        /// access loads the file.
        /// </summary>
        public static KeyValueDataStore Data
        {
            get
            {
                if (_data == null)
                {
                    lock (_lockObject)
                    {
                        if (_data == null)
                        {
                            _data = new KeyValueDataStore();
                        }
                    }
                }

                return _data;
            }
        }
        public override KeyValueSetting Find(List<KeyValueSetting> entities, KeyValueSetting t)
        {
            // Matches by Key, so a new instance carrying an existing key is found.
            return entities.FirstOrDefault(c => c.Key == t.Key);
        }

        /// <summary>
        /// Comparison is ordinal and case-sensitive, so "Mode" and "mode" are different keys.
        /// </summary>
        public override KeyValueSetting FindWithId(List<KeyValueSetting> entities, string key)
        {
            return entities.FirstOrDefault(c => c.Key == key);
        }

        /// <summary>
        /// Replaces the singleton with a new instance whose constructor reads the file again. Code
        /// that still holds the old instance keeps its old cache, though both instances share the
        /// static _cacheLock.
        /// </summary>
        public static void Refresh()
        {
            lock (_lockObject)
            {                              
                _data = new KeyValueDataStore();           
            }
        }
    }
}
