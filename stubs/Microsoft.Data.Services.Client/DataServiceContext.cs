// Stands in for WCF Data Services 5 (Microsoft.Data.Services.Client), System.Data.Services.Client:
// the OData client context the generated SPF/VMM proxies derive from. System Center SPF (the server
// that commands VMM) can't be had, so the .NET callers send nothing over the wire: every context with the same service
// root shares one in-memory store of entity sets. AddObject/AddRelatedObject/UpdateObject/DeleteObject/
// AddLink queue changes, SaveChanges applies them to the store, CreateQuery<T> queries what it holds.
// The store's service takes the account (credentials) that first saved to it; a request with other
// credentials is refused with 401, as the server would refuse a wrong login. Playing the server's part,
// SaveChanges gives a new entity with an empty Guid ID a new one and, on a service with a Jobs set
// (VMM), records each change as a completed job under the response's x-ms-request-id.
// A service root on 127.0.0.1 also answers plain HTTP over its store, for scripts (DataServiceContext.Http.cs).
using System.Collections;
using System.Collections.Generic;
using System.Data.Services.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Reflection;
using Microsoft.Data.Edm;

namespace System.Data.Services.Client
{
    public partial class DataServiceContext
    {
        private static readonly Dictionary<string, Dictionary<string, List<object>>> Stores = new Dictionary<string, Dictionary<string, List<object>>>();
        private static readonly Dictionary<object, NetworkCredential> Accounts = new Dictionary<object, NetworkCredential>();

        private readonly Dictionary<string, List<object>> _sets;
        private readonly List<Change> _changes = new List<Change>();

        public DataServiceContext(Uri serviceRoot) : this(serviceRoot, DataServiceProtocolVersion.V3)
        {
        }

        public DataServiceContext(Uri serviceRoot, DataServiceProtocolVersion maxProtocolVersion)
        {
            if (serviceRoot == null)
                throw new ArgumentNullException("serviceRoot");
            BaseUri = serviceRoot;
            MaxProtocolVersion = maxProtocolVersion;
            Format = new DataServiceClientFormat();
            string key = serviceRoot.AbsoluteUri.TrimEnd('/').ToLowerInvariant();
            lock (Stores)
            {
                if (!Stores.TryGetValue(key, out _sets))
                {
                    Stores[key] = _sets = new Dictionary<string, List<object>>(StringComparer.OrdinalIgnoreCase);
                    ContextTypes[key] = GetType();
                    Listen(serviceRoot);
                }
            }
        }

        public Uri BaseUri { get; private set; }

        public DataServiceProtocolVersion MaxProtocolVersion { get; private set; }

        public ICredentials Credentials { get; set; }

        /// <summary>
        /// IgnoreMissingProperties, ResolveName and ResolveType are stored but never read in this
        /// stub, because nothing is serialized or materialized. In the real client they steer how
        /// types and properties map to and from the wire.
        /// </summary>
        public bool IgnoreMissingProperties { get; set; }

        public Func<Type, string> ResolveName { get; set; }

        public Func<string, Type> ResolveType { get; set; }

        public DataServiceClientFormat Format { get; private set; }

        public event EventHandler<SendingRequest2EventArgs> SendingRequest2;

        protected Type DefaultResolveType(string typeName, string fullNamespace, string languageDependentNamespace)
        {
            if (typeName == null || !typeName.StartsWith(fullNamespace + ".", StringComparison.Ordinal))
                return null;
            string clrName = languageDependentNamespace + typeName.Substring(fullNamespace.Length);
            return GetType().Assembly.GetType(clrName, false);
        }

        public DataServiceQuery<T> CreateQuery<T>(string entitySetName)
        {
            // The set is copied when the query is made, not when it is enumerated. The copy holds
            // the very objects in the store, so a property changed on a queried entity is seen by
            // every context at once, even before SaveChanges. The real client sends the query when
            // it is enumerated and builds its entities from the reply.
            return new DataServiceQuery<T>(Items(entitySetName).OfType<T>().AsQueryable());
        }

        private IEnumerable<object> Items(string entitySetName)
        {
            Authenticate(false);
            object[] items;
            lock (_sets)
            {
                List<object> set;
                items = _sets.TryGetValue(entitySetName, out set) ? set.ToArray() : new object[0];
            }
            return items;
        }

        public void AddObject(string entitySetName, object entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");
            if (IsTracked(entity))
                throw new InvalidOperationException("The context is already tracking the entity.");
            // No check is made on entitySetName, so a null or empty name is queued as it is. The
            // real AddObject rejects such a name with an argument exception.
            _changes.Add(new Change { Kind = ChangeKind.Add, Set = entitySetName, Entity = entity });
        }

        public void AddRelatedObject(object source, string sourceProperty, object target)
        {
            if (source == null || target == null)
                throw new ArgumentNullException(source == null ? "source" : "target");
            var setAttribute = (EntitySetAttribute)Attribute.GetCustomAttribute(target.GetType(), typeof(EntitySetAttribute));
            AddObject(setAttribute != null ? setAttribute.EntitySet : sourceProperty, target);
            AddLink(source, sourceProperty, target);
        }

        public void UpdateObject(object entity)
        {
            RequireTracked(entity);
            if (!_changes.Any(c => c.Entity == entity && c.Kind != ChangeKind.Link))
                _changes.Add(new Change { Kind = ChangeKind.Update, Set = SetOf(entity), Entity = entity });
        }

        public void DeleteObject(object entity)
        {
            RequireTracked(entity);
            int added = _changes.FindIndex(c => c.Entity == entity && c.Kind == ChangeKind.Add);
            if (added >= 0)
            {
                _changes.RemoveAt(added);
                return;
            }
            _changes.RemoveAll(c => c.Entity == entity && c.Kind == ChangeKind.Update);
            _changes.Add(new Change { Kind = ChangeKind.Delete, Set = SetOf(entity), Entity = entity });
        }

        public void AddLink(object source, string sourceProperty, object target)
        {
            RequireTracked(source);
            RequireTracked(target);
            _changes.Add(new Change { Kind = ChangeKind.Link, Set = SetOf(source), Entity = source, Property = sourceProperty, Target = target });
        }

        public DataServiceResponse SaveChanges()
        {
            Authenticate(_changes.Count > 0);
            var responses = new List<OperationResponse>();
            foreach (Change change in _changes)
            {
                OnSendingRequest(change);
                lock (_sets)
                {
                    List<object> set;
                    if (!_sets.TryGetValue(change.Set, out set))
                        _sets[change.Set] = set = new List<object>();
                    if (change.Kind == ChangeKind.Add)
                    {
                        GiveKey(change.Entity);
                        set.Add(change.Entity);
                    }
                    else if (change.Kind == ChangeKind.Delete)
                        set.Remove(change.Entity);
                    else if (change.Kind == ChangeKind.Link)
                        Link(change.Entity, change.Property, change.Target);
                }
                var response = new OperationResponse(change.Kind == ChangeKind.Add ? 201 : 204);
                Guid requestId = Guid.NewGuid();
                response.Headers["x-ms-request-id"] = requestId.ToString();
                RecordJob(requestId, change);
                responses.Add(response);
            }
            _changes.Clear();
            return new DataServiceResponse(responses);
        }

        // The server keys a new entity: an empty Guid ID gets a new one, as a created VM gets its id.
        private static void GiveKey(object entity)
        {
            PropertyInfo id = entity.GetType().GetProperty("ID");
            if (id != null && id.PropertyType == typeof(Guid) && id.CanWrite && (Guid)id.GetValue(entity, null) == Guid.Empty)
                id.SetValue(entity, Guid.NewGuid(), null);
        }

        // A service with a Jobs set (VMM) tracks each change as a job named by the request id. Here
        // the change is applied at once, so the job is recorded as completed on the entity's stamp.
        private void RecordJob(Guid requestId, Change change)
        {
            PropertyInfo jobs = GetType().GetProperty("Jobs");
            if (jobs == null || !jobs.PropertyType.IsGenericType)
                return;
            Type jobType = jobs.PropertyType.GetGenericArguments()[0];
            object job = Activator.CreateInstance(jobType);
            SetIfPresent(job, "ID", requestId);
            PropertyInfo stamp = change.Entity.GetType().GetProperty("StampId");
            if (stamp != null)
                SetIfPresent(job, "StampId", stamp.GetValue(change.Entity, null));
            SetIfPresent(job, "Name", change.Kind + " " + change.Entity.GetType().Name);
            SetIfPresent(job, "Status", "Completed");
            SetIfPresent(job, "IsCompleted", true);
            SetIfPresent(job, "EndTime", DateTime.UtcNow);
            // OData complex values (the job's error info) always come back, empty when nothing went wrong.
            foreach (PropertyInfo complex in jobType.GetProperties().Where(p => p.CanWrite && p.PropertyType.IsClass && p.PropertyType != typeof(string) && p.PropertyType.GetConstructor(Type.EmptyTypes) != null))
                complex.SetValue(job, Activator.CreateInstance(complex.PropertyType), null);
            lock (_sets)
            {
                List<object> set;
                if (!_sets.TryGetValue(jobs.Name, out set))
                    _sets[jobs.Name] = set = new List<object>();
                set.Add(job);
            }
        }

        private static void SetIfPresent(object entity, string name, object value)
        {
            PropertyInfo property = entity.GetType().GetProperty(name);
            if (property != null && property.CanWrite && value != null)
                property.SetValue(entity, value, null);
        }

        private void Authenticate(bool isSaving)
        {
            NetworkCredential given = Credentials == null ? null : Credentials.GetCredential(BaseUri, "Basic");
            lock (Accounts)
            {
                NetworkCredential account;
                if (!Accounts.TryGetValue(_sets, out account))
                {
                    if (isSaving && given != null)
                        Accounts[_sets] = new NetworkCredential(given.UserName, given.Password, given.Domain);
                    return;
                }
                if (given == null || given.UserName != account.UserName || given.Password != account.Password || (given.Domain ?? "") != (account.Domain ?? ""))
                    throw new DataServiceQueryException("An error occurred while processing this request.", new DataServiceClientException("Unauthorized", 401));
            }
        }

        /// <summary>
        /// The HttpWebRequest handed to handlers is never sent, so headers they set reach no
        /// server. The event is raised only for queued changes and never for queries, while the
        /// real client raises it for every request it sends.
        /// </summary>
        private void OnSendingRequest(Change change)
        {
            var handler = SendingRequest2;
            if (handler == null)
                return;
            var request = WebRequest.CreateHttp(new Uri(BaseUri.AbsoluteUri.TrimEnd('/') + "/" + change.Set));
            request.Method = change.Kind == ChangeKind.Delete ? "DELETE" : change.Kind == ChangeKind.Update ? "MERGE" : "POST";
            request.Credentials = Credentials;
            handler(this, new SendingRequest2EventArgs(new HttpWebRequestMessage(request)));
        }

        private static void Link(object source, string sourceProperty, object target)
        {
            PropertyInfo property = source.GetType().GetProperty(sourceProperty);
            if (property == null)
                throw new InvalidOperationException("The entity has no property '" + sourceProperty + "'.");
            object value = property.GetValue(source, null);
            MethodInfo add = value == null ? null : value.GetType().GetMethod("Add", new[] { target.GetType() });
            if (add != null && !(value is IList && ((IList)value).Contains(target)))
                add.Invoke(value, new[] { target });
            else if (add == null)
                property.SetValue(source, target, null);
        }

        private bool IsTracked(object entity)
        {
            return _changes.Any(c => c.Entity == entity && c.Kind != ChangeKind.Link) || SetOf(entity) != null;
        }

        private void RequireTracked(object entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");
            if (!IsTracked(entity))
                throw new InvalidOperationException("The context is not currently tracking the entity.");
        }

        private string SetOf(object entity)
        {
            Change added = _changes.FirstOrDefault(c => c.Entity == entity && c.Kind == ChangeKind.Add);
            if (added != null)
                return added.Set;
            lock (_sets)
                return _sets.Where(s => s.Value.Contains(entity)).Select(s => s.Key).FirstOrDefault();
        }

        private enum ChangeKind
        {
            Add,
            Update,
            Delete,
            Link
        }

        private sealed class Change
        {
            public ChangeKind Kind;
            public string Set;
            public object Entity;
            public string Property;
            public object Target;
        }
    }

    public sealed class DataServiceClientFormat
    {
        /// <summary>
        /// LoadServiceModel is stored but never called in this stub. The real client uses it to
        /// load the service's model.
        /// </summary>
        public Func<IEdmModel> LoadServiceModel { get; set; }
    }

    public class DataServiceQuery<TElement> : IOrderedQueryable<TElement>
    {
        private readonly IQueryable<TElement> _source;

        internal DataServiceQuery(IQueryable<TElement> source)
        {
            _source = source;
        }

        // The entities in the store already hold their related entities; nothing more to fetch.
        public DataServiceQuery<TElement> Expand(string path)
        {
            return this;
        }

        public Type ElementType
        {
            get { return typeof(TElement); }
        }

        public Expression Expression
        {
            get { return _source.Expression; }
        }

        public IQueryProvider Provider
        {
            get { return _source.Provider; }
        }

        public IEnumerator<TElement> GetEnumerator()
        {
            return _source.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
