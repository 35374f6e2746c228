// Stand-in for System.Management.Automation.PSObject, PSCredential, PSDataCollection<T>, PSDataStreams,
// ErrorRecord and the other plain data types of Windows PowerShell, which has no runtime on Mono.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Security;

namespace System.Management.Automation
{
    public class PSObject
    {
        public PSObject() : this(new object()) { }

        public PSObject(object obj)
        {
            BaseObject = obj ?? throw new ArgumentNullException(nameof(obj));
            for (var t = obj.GetType(); t != null; t = t.BaseType) TypeNames.Add(t.FullName);
        }

        /// <summary>An object that PowerShell gave back (HostProcess): its type names, properties and text as PowerShell gave them.</summary>
        internal PSObject(object obj, IEnumerable<string> typeNames, List<PSPropertyInfo> properties, string text) : this(obj)
        {
            TypeNames.Clear();
            foreach (var t in typeNames) TypeNames.Add(t);
            this.properties = properties;
            this.text = text;
        }

        private readonly List<PSPropertyInfo> properties;
        private readonly string text;

        public object BaseObject { get; }
        public object ImmediateBaseObject => BaseObject;
        public Collection<string> TypeNames { get; } = new Collection<string>();

        /// <summary>The base object's public properties, or a hashtable's entries.</summary>
        public IEnumerable<PSPropertyInfo> Properties
        {
            get
            {
                if (properties != null) return properties;
                if (BaseObject is IDictionary d)
                    return d.Keys.Cast<object>().Select(k => new PSPropertyInfo(k.ToString(), d[k]?.GetType().FullName ?? "System.Object", () => d[k])).ToList();
                return BaseObject.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0)
                    .Select(p => new PSPropertyInfo(p.Name, p.PropertyType.FullName, () => p.GetValue(BaseObject))).ToList();
            }
        }

        public static PSObject AsPSObject(object obj) => obj as PSObject ?? new PSObject(obj);

        public override string ToString() => text ?? BaseObject.ToString();
    }

    public class PSPropertyInfo
    {
        private readonly Func<object> getter;

        internal PSPropertyInfo(string name, string typeNameOfValue, Func<object> getter)
        {
            Name = name;
            TypeNameOfValue = typeNameOfValue;
            this.getter = getter;
        }

        public string Name { get; }
        public string TypeNameOfValue { get; }
        public object Value => getter();
    }

    /// <summary>The hashtable PowerShell hands over for primitive-only dictionaries.</summary>
    public sealed class PSPrimitiveDictionary : Hashtable
    {
    }

    public sealed class PSCredential
    {
        public PSCredential(string userName, SecureString password)
        {
            UserName = userName;
            Password = password;
        }

        public string UserName { get; }
        public SecureString Password { get; }

        public NetworkCredential GetNetworkCredential() => new NetworkCredential(UserName, Password);
    }

    public sealed class DataAddedEventArgs : EventArgs
    {
        internal DataAddedEventArgs(int index, object item) { Index = index; NewRecords = new[] { item }; }
        public int Index { get; }
        /// <summary>What was added.</summary>
        public IList NewRecords { get; }
    }

    public class PSDataCollection<T> : IList<T>
    {
        private readonly List<T> items = new List<T>();

        public event EventHandler<DataAddedEventArgs> DataAdded;

        public T this[int index] { get => items[index]; set => items[index] = value; }
        public int Count => items.Count;
        public bool IsReadOnly => false;

        public void Add(T item)
        {
            int index;
            lock (items) { items.Add(item); index = items.Count - 1; }
            DataAdded?.Invoke(this, new DataAddedEventArgs(index, item));
        }

        public Collection<T> ReadAll()
        {
            lock (items)
            {
                var all = new Collection<T>(items.ToList());
                items.Clear();
                return all;
            }
        }

        public void Clear() => items.Clear();
        public bool Contains(T item) => items.Contains(item);
        public void CopyTo(T[] array, int arrayIndex) => items.CopyTo(array, arrayIndex);
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
        public int IndexOf(T item) => items.IndexOf(item);
        public void Insert(int index, T item) => items.Insert(index, item);
        public bool Remove(T item) => items.Remove(item);
        public void RemoveAt(int index) => items.RemoveAt(index);
    }

    public sealed class PSDataStreams
    {
        public PSDataCollection<ErrorRecord> Error { get; set; } = new PSDataCollection<ErrorRecord>();
        public PSDataCollection<WarningRecord> Warning { get; set; } = new PSDataCollection<WarningRecord>();
        public PSDataCollection<VerboseRecord> Verbose { get; set; } = new PSDataCollection<VerboseRecord>();
        public PSDataCollection<DebugRecord> Debug { get; set; } = new PSDataCollection<DebugRecord>();

        public void ClearStreams()
        {
            Error.Clear(); Warning.Clear(); Verbose.Clear(); Debug.Clear();
        }
    }

    public class ErrorRecord
    {
        public ErrorRecord(Exception exception, string errorId, ErrorCategory errorCategory, object targetObject)
        {
            Exception = exception;
            FullyQualifiedErrorId = errorId;
            CategoryInfo = errorCategory;
            TargetObject = targetObject;
        }

        public Exception Exception { get; }
        public string FullyQualifiedErrorId { get; }
        public ErrorCategory CategoryInfo { get; }
        public object TargetObject { get; }

        public override string ToString() => Exception?.Message ?? FullyQualifiedErrorId;
    }

    public enum ErrorCategory { NotSpecified = 0, InvalidOperation = 9, InvalidArgument = 5 }

    public class InformationalRecord
    {
        public InformationalRecord(string message) { Message = message; }
        public string Message { get; }
        public override string ToString() => Message;
    }

    public class WarningRecord : InformationalRecord { public WarningRecord(string message) : base(message) { } }
    public class VerboseRecord : InformationalRecord { public VerboseRecord(string message) : base(message) { } }
    public class DebugRecord : InformationalRecord { public DebugRecord(string message) : base(message) { } }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
        public RuntimeException(string message, Exception innerException) : base(message, innerException) { }
    }

    public enum PSLanguageMode { FullLanguage = 0, RestrictedLanguage = 1, NoLanguage = 2, ConstrainedLanguage = 3 }

    /// <summary>The variables a script would see: kept per runspace.</summary>
    public sealed class SessionStateProxy
    {
        private readonly Dictionary<string, object> variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal IDictionary<string, object> Variables { get { lock (variables) return new Dictionary<string, object>(variables); } }

        public void SetVariable(string name, object value) { lock (variables) variables[name] = value; }

        public object GetVariable(string name) { lock (variables) return variables.TryGetValue(name, out var v) ? v : null; }
    }
}

namespace System.Management.Automation.Remoting
{
    public class PSRemotingTransportException : RuntimeException
    {
        public PSRemotingTransportException(string message) : base(message) { }
    }
}
