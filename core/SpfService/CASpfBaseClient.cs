/*
 * Talks to a management service over OData through generated data-service contexts: one shared VMM
 * context and one shared Admin context, each built on first use with the constructor's
 * credentials, plus a fresh tenant context per call that sends a principal header naming the
 * tenant user. Read methods query these contexts, often filtering on the server first and then
 * again in memory for conditions the query cannot express. Changes follow one pattern: load the
 * entity, change it, mark it with UpdateObject, AddObject or DeleteObject, call SaveChanges, and
 * take the job id from the first response's request-id header. Callers can pass that id to
 * WaitForJobToComplete, which polls the shared context until the job finishes or the timeout
 * passes. Failures in the listing calls are turned into SelbeLixOpError through OnException.
 */
using SelbeLix.WAP.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Services.Client;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Serialization;
using SelbeLix.WAP.SpfClient;
using SelbeLix.WAP.SpfClient.Common;
using SelbeLix.WAP.SpfClient.SpfService;
using CAAdmin = SelbeLix.WAP.SpfClient.SpfAdmin;
using CAVmm = SelbeLix.WAP.SpfClient.SpfService;
using DataContracts = SelbeLix.WAP.VConnect.DataContracts;

namespace SpfService
{
    /// <summary>
    /// Keeps the connection settings and the two shared contexts. Each shared context is created
    /// under its own lock with a second null check inside, so concurrent first calls build only one
    /// of each.
    /// </summary>
    public class CASpfBaseClient
    {
        /// <summary>
        /// The URL given to the constructor, minus one trailing slash; SpfAdminUrl and SpfVmmUrl
        /// derive their defaults from it whenever no explicit value has been set.
        /// </summary>
        private string _spfBaseUrl;
        private string _userName;
        private string _ownerName;
        private string _password;
        private string _domain;

        /// <summary>
        /// Explicit URL overrides. A non-empty value is returned as is by the getter. The shared
        /// contexts read their URL only once, when first built, so setting a URL after the first
        /// GetVmm or GetAdmin call does not move that context.
        /// </summary>
        private string _spfVmmUrl;
        private string _spfAdminUrl;

        /// <summary>
        /// Volatile so that the unlocked first check in GetVmm and GetAdmin sees a context that
        /// another thread has already assigned inside the lock.
        /// </summary>
        private volatile CAVmm.VMM _vmm;
        private volatile CAAdmin.Admin _admin;

        public string SpfAdminUrl
        {
            get
            {
                // An explicit non-empty value wins over any derivation below.
                if (!String.IsNullOrEmpty(_spfAdminUrl))
                {
                    return _spfAdminUrl;
                }

                // A base ending in SC2012R2 (case ignored) gets the admin service path appended. A
                // base ending in the VMM service path is rebuilt from its scheme, host and port
                // alone, so any other path segments are dropped. Any other base is returned
                // unchanged.
                string spfAdminUrl = _spfBaseUrl;
                if (spfAdminUrl.EndsWith("SC2012R2", StringComparison.OrdinalIgnoreCase))
                {
                    // Ex: http://<ip>/SC2012R2/Admin/Microsoft.Management.Odata.svc
                    spfAdminUrl = spfAdminUrl + "/Admin/Microsoft.Management.Odata.svc";
                }
                else if (spfAdminUrl.EndsWith("VMM/Microsoft.Management.Odata.svc", StringComparison.OrdinalIgnoreCase))
                {
                    // If the input URL is just pointing at the VMM site, just switch out
                    // the ending to get the admin site url
                    // from https://localhost:8090/VMM/Microsoft.Management.Odata.svc
                    // to   https://localhost:8090/SC2012R2/Admin/Microsoft.Management.Odata.svc

                    // Create one and grab params and create a new one with the format
                    var spfBaseUri = new Uri(spfAdminUrl);

                    // Get individual bits about URL that we need.
                    string host = spfBaseUri.Host;
                    // Uri.Port yields the scheme's default when the URL names no port, so the
                    // rebuilt URL always carries an explicit port, for example 443 for https.
                    int port = spfBaseUri.Port;
                    string scheme = spfBaseUri.Scheme;

                    // Assemble URL
                    spfAdminUrl = string.Format("{0}://{1}:{2}/{3}", scheme, host, port, "SC2012R2/Admin/Microsoft.Management.Odata.svc");

                }
                // Nothing is cached, so every read of the property repeats the derivation.
                return spfAdminUrl;
            }
            set
            {
                _spfAdminUrl = value;
            }
        }

        /// <summary>
        /// Matches on role id; ToList fetches every match before FirstOrDefault picks one in
        /// memory, and the result is null when no role has the id.
        /// </summary>
        public CAVmm.UserRole GetUserRole(Guid subscriptionId)
        {
            return GetVmm().UserRoles.Where(u => u.ID == subscriptionId).ToList().FirstOrDefault();
        }

        /// <summary>
        /// The name comparison is done by the service as an exact match; null when no role has that
        /// name.
        /// </summary>
        public CAVmm.UserRole GetUserRole(string tenantName)
        {
            return GetVmm().UserRoles.Where(u => u.Name == tenantName).ToList().FirstOrDefault();
        }

        /// <summary>
        /// Does nothing when no role has the name; otherwise deletes the first match through the
        /// shared context and saves at once, so the delete is sent before the method returns.
        /// </summary>
        public void DeleteUserRole(string tenantName)
        {
            var vmm = GetVmm();
            var userRole = vmm.UserRoles.Where(u => u.Name == tenantName).ToList().FirstOrDefault();
            if (userRole != null)
            {
                vmm.DeleteObject(userRole);
                vmm.SaveChanges();
            }
        }

        public string SpfVmmUrl
        {
            get
            {
                // An explicit non-empty value wins over the derivation below.
                if (!String.IsNullOrEmpty(_spfVmmUrl))
                {
                    return _spfVmmUrl;
                }

                // Only a base ending in SC2012R2 is extended with the VMM service path; unlike
                // SpfAdminUrl, any other base, including one already ending in the VMM service
                // path, is used unchanged.
                string spfVmmUrl = _spfBaseUrl;
                if (spfVmmUrl.EndsWith("SC2012R2", StringComparison.OrdinalIgnoreCase))
                {
                    // Ex: http://<ip>/SC2012R2/VMM/Microsoft.Management.Odata.svc
                    spfVmmUrl = spfVmmUrl + "/VMM/Microsoft.Management.Odata.svc";
                }
                return spfVmmUrl;
            }
            set
            {
                _spfVmmUrl = value;
            }
        }

        /// <summary>
        /// Separate locks keep creation of the admin context from waiting on the VMM context. The
        /// tenant GetVmm overload also takes _updateVmmLock while it builds its per-call context.
        /// </summary>
        private readonly object _updateVmmLock = new object();
        private readonly object _updateAdminLock = new object();

        /// <summary>
        /// No request is sent here; contexts are built on first use. domain and ownerName default
        /// to null, and a null or empty domain later leads to a credential of user name and
        /// password only.
        /// </summary>
        public CASpfBaseClient(string spfUrl, string userName, string password, string domain = null, string ownerName = null)
        {
            _spfBaseUrl = spfUrl;
            _userName = userName;
            _password = password;
            _domain = domain;

            // Exactly one trailing slash is removed, so a base ending "/SC2012R2/" becomes one
            // ending "/SC2012R2" and matches the suffix tests in the URL properties. A null or
            // empty URL is kept as it is.
            if (!String.IsNullOrEmpty(_spfBaseUrl) && _spfBaseUrl.EndsWith("/"))
            {
                _spfBaseUrl = _spfBaseUrl.Remove(_spfBaseUrl.Length - 1, 1);
            }
        }

        /// <summary>
        /// Only the stamp filter runs on the server; every adapter on that stamp is fetched and
        /// compared by network id in memory, stopping at the first match. A stamp with no adapters
        /// gives false.
        /// </summary>
        public bool IsAnyVirtualMachineHasNetwork(Guid stampId, Guid spfNetworkId)
        {
            foreach (var perm in GetVmm().VirtualNetworkAdapters.Where(v => v.StampId == stampId))
            {
                if (perm.VMNetworkId == spfNetworkId)
                {
                    return true;
                }
            }

            return false;
        }

        public string GetStampId(string stampName)
        {
            // Both names are lowercased, so the match ignores case. First throws when nothing
            // matches.
            stampName = stampName.ToLowerInvariant();
            var query = from Stamp in GetAdmin().Stamps
                        where Stamp.Name.ToLower() == stampName
                        select Stamp;

            var stamp = query.First();

            return stamp.ID.ToString();
        }

        /// <summary>
        /// stampId and subscriptionId must be GUID strings, or new Guid throws a FormatException
        /// when the query is evaluated. Null is returned when no VM matches.
        /// </summary>
        public VirtualMachine GetVirtualMachineByVMName(string stampId, string subscriptionId, string vmName)
        {
            IQueryable<VirtualMachine> query = null;
            // With no subscription id, the VM of that name on the stamp is returned, whoever owns
            // it.
            if (string.IsNullOrEmpty(subscriptionId))
            {
                query = GetVmm().VirtualMachines.Where(v => v.StampId == new Guid(stampId) && v.Name == vmName);
            }
            else
            {
                // The owner-scoped branch also expands disks and network adapters, so only it
                // returns those sets filled in; the unscoped branch returns the VM without them.
                query = GetVmm().VirtualMachines.Expand("VirtualHardDisks").Expand("VirtualNetworkAdapters");
                query = query.Where(v => v.StampId == new Guid(stampId) && v.Owner.RoleID == new Guid(subscriptionId) && v.Name == vmName);
            }
            var vm = query.FirstOrDefault();

            return vm;
        }

        public VirtualMachine GetVirtualMachineById(string stampId, string subscriptionId, string vmId)
        {
            // Five related sets are expanded so owner, cloud, drives, adapters and disks arrive in
            // one request. Each non-empty id below adds one more filter, so with all three empty
            // this returns the first VM the service lists.
            IQueryable<VirtualMachine> query = GetVmm().VirtualMachines
                .Expand("Owner")
                .Expand("Cloud")
                .Expand("VirtualDiskDrives")
                .Expand("VirtualNetworkAdapters")
                .Expand("VirtualHardDisks");
            if (!String.IsNullOrEmpty(subscriptionId))
            {
                query = query.Where(v => v.Owner.RoleID == new Guid(subscriptionId));
            }
            if (!String.IsNullOrEmpty(stampId))
            {
                query = query.Where(v => v.StampId == new Guid(stampId));
            }
            if (!String.IsNullOrEmpty(vmId))
            {
                query = query.Where(v => v.ID == new Guid(vmId));
            }
            return query.FirstOrDefault();
        }

        public IEnumerable<VirtualDiskDrive> GetVirtualMachineDisksById(string vmId)
        {
            // Returns an unexecuted query; each enumeration by the caller sends a new request. An
            // empty vmId leaves it unfiltered, listing every disk drive.
            IQueryable<VirtualDiskDrive> query = GetVmm().VirtualDiskDrives;
            if (!String.IsNullOrEmpty(vmId))
            {
                query = query.Where(v => v.VMId == new Guid(vmId));
            }
            return query;
        }

        public List<VirtualMachine> GetVirtualMachines(string subscriptionId, string vmName = null)
        {
            var vms = new List<VirtualMachine>();

            try
            {
                // ToList forces the request inside the try, so service failures reach OnException
                // and leave as SelbeLixOpError instead of surfacing later in the caller.
                vms = InternalGetVirtualMachines(subscriptionId, vmName).ToList();
            }
            catch (Exception ex)
            {
                OnException(ex);
                throw;
            }

            return vms;
        }

        public List<VirtualMachine> GetAllUserRoleVirtualMachines(string subscriptionId, string vmName = null)
        {
            var vms = new List<VirtualMachine>();

            try
            {
                vms = InternalGetVirtualMachines(subscriptionId, vmName).ToList();
                // Shared VMs are those owned by another role whose GrantedToList holds this role's
                // id. The owner filter runs on the server, but the grant test runs in memory, so
                // every VM not owned by the role is downloaded before it is applied.
                var sharedVms =
                    GetVmm().VirtualMachines.Where(v => v.Owner.RoleID != new Guid(subscriptionId))
                        .ToList()
                        .Where(v =>
                            v.GrantedToList.Any(
                                g => g.RoleID == new Guid(subscriptionId)))
                        .ToList();
                // The owned and shared sets cannot overlap, since one requires the owner id and
                // the other excludes it; owned VMs come first in the result.
                vms = vms.Concat(sharedVms).ToList();
            }
            catch (Exception ex)
            {
                OnException(ex);
                throw;
            }

            return vms;
        }

        public IEnumerable<VirtualMachine> GetAllVirtualMachines()
        {
            // Returns the unexecuted query with disks expanded; nothing is sent until the caller
            // enumerates it, and errors raised then do not pass through OnException.
            return InternalGetVirtualMachines(null);
        }

        public List<VirtualMachine> GetUserRoleVirtualMachines(string stampId, string userRole, string subscriptionId)
        {
            List<VirtualMachine> vms = new List<VirtualMachine>();

            try
            {
                // The stamp filter runs on the server; the rest runs in memory. A VM is kept when
                // any grant names userRole by role name, or when its owner id equals
                // subscriptionId, so a VM owned by another role but granted to userRole is
                // included.
                vms = GetVmm().VirtualMachines.Where(v => v.StampId == new Guid(stampId)).ToList().Where(
                    v =>
                        v.GrantedToList.Any(g => (g.RoleName == userRole)) || v.Owner.RoleID == new Guid(subscriptionId))
                    .ToList();
            }
            catch (Exception ex)
            {
                OnException(ex);
                throw;
            }

            return vms;
        }

        public List<PerformanceData> GetVmPerformanceData(string stampId, string vmId, string timeFrame)
        {
            // All three conditions are sent to the server; timeFrame must equal the stored value
            // exactly. The ids must be GUID strings or new Guid throws.
            return GetVmm().PerformanceData.Where(
                v =>
                    v.StampId == new Guid(stampId) &&
                    v.VMId == new Guid(vmId) &&
                    v.TimeFrame == timeFrame).ToList();
        }

        /// <summary>
        /// This always ends by throwing SelbeLixOpError. The first handler that matches throws, so
        /// the checks below run only while none has thrown yet.
        /// </summary>
        public void OnException(Exception ex)
        {
            // Precedence runs from the outermost exception inward: a DataServiceClientException on
            // ex itself is reported first; otherwise its direct inner exception decides, with a
            // WebException inner reported through its own message; anything else ends with ex's
            // own message.
            if (ex is DataServiceClientException)
            {
                OnDataServiceException(ex as DataServiceClientException);
            }

            // Only one level of nesting is examined; an exception buried deeper falls through to
            // the last call and is reported with the outer message.
            var inner = ex.InnerException;
            if (inner is DataServiceClientException)
            {
                OnDataServiceException(inner as DataServiceClientException);
            }
            else if (inner is WebException)
            {
                OnWebException(inner);
            }
            OnWebException(ex);
        }

        private static void OnDataServiceException(DataServiceClientException ex)
        {
            string excString = "Error loading Hyper-V Virtual Machines list. Error message: {0} ({1})";

            // A 404 gets a fixed explanation plus HttpStatusCode.NotFound, which formats as its
            // enum name rather than a number.
            if (ex.StatusCode == 404)
            {
                excString = String.Format(excString, "Configured SPF service url was not found", HttpStatusCode.NotFound);
                throw new SelbeLixOpError(excString);
            }

            // Any other code reports the service message and the numeric code, so status 500 with
            // message M reads "... Error message: M (500)".
            excString = String.Format(excString, ex.Message, ex.StatusCode);
            throw new SelbeLixOpError(excString);
        }

        private static void OnWebException(Exception ex)
        {
            // Serves web errors and the fallback for every other exception. Only the message
            // string is passed to the new SelbeLixOpError, so the original exception is not
            // attached to it.
            throw new SelbeLixOpError(String.Format("Error loading Hyper-V Virtual Machines list. Error message: {0}", ex.Message));
        }

        protected IEnumerable<VirtualMachine> InternalGetVirtualMachines(string subscriptionId, string vmName = null)
        {
            IQueryable<VirtualMachine> query;
            // Without a subscription id every VM is listed with disks expanded; with one, only VMs
            // whose owner role id matches are kept, and disks are not expanded. The query is
            // returned unexecuted.
            if (string.IsNullOrEmpty(subscriptionId))
            {
                query = GetVmm().VirtualMachines.Expand("VirtualHardDisks");
            }
            else
            {
                query = GetVmm().VirtualMachines.Where(v => v.Owner.RoleID == new Guid(subscriptionId));
            }

            // A non-empty vmName adds an exact name filter in both branches.
            if (!string.IsNullOrEmpty(vmName))
            {
                query = query.Where(v => v.Name == vmName);
            }

            return query;
        }

        /// <summary>
        /// First throws InvalidOperationException when no cloud has the id.
        /// </summary>
        public Cloud GetCloud(Guid cloudId)
        {
            return GetVmm().Clouds.Where(v => v.ID == cloudId).ToList().First();
        }

        public SelbeLix.WAP.SpfClient.SpfService.VMM GetVmm()
        {
            // Fast path without locking once the shared context exists; the URL and credentials
            // are read only on the first build.
            if (_vmm != null)
            {
                return _vmm;
            }

            // The second null test inside the lock stops two threads that both saw null from each
            // building a context.
            lock (_updateVmmLock)
            {
                if (_vmm != null)
                {
                    return _vmm;
                }

                // With a domain the credential carries user, password and domain; otherwise only
                // user and password. Every context this class builds follows the same rule.
                _vmm = new CAVmm.VMM(new Uri(SpfVmmUrl))
                {
                    Credentials = (!String.IsNullOrEmpty(_domain) ? new NetworkCredential(_userName, _password, _domain) : new NetworkCredential(_userName, _password))
                };
                // SendingRequest2 fires for each request this context sends; the handler turns on
                // PreAuthenticate.
                _vmm.SendingRequest2 += SendingRequest2;

                // Lets entities load when the service returns properties the generated classes
                // lack, instead of failing the read.
                _vmm.IgnoreMissingProperties = true;
            }

            return _vmm;
        }

        public SelbeLix.WAP.SpfClient.SpfService.VMM GetVmm(Guid subscriptionId, string tenantUserName)
        {
            // Builds a tenant-scoped context for this call alone. The shared _vmm that the
            // parameterless GetVmm() returns is left as it is.
            CAVmm.VMM vmm;
            lock (_updateVmmLock)
            {
                // Same suffix rules as the URL properties, but with the subscription id inserted
                // as a path segment: a base ending "/SC2012R2" becomes ".../SC2012R2/VMM/<id>/"
                // followed by the service name. A base matching neither suffix is used unchanged,
                // so the context then points at that base URL.
                var spfVmmUrl = _spfBaseUrl;
                if (spfVmmUrl.EndsWith("SC2012R2", StringComparison.OrdinalIgnoreCase))
                {
                    spfVmmUrl = spfVmmUrl + "/VMM/" + subscriptionId.ToString().Replace("{", "").Replace("}", "") +
                                "/Microsoft.Management.Odata.svc";
                }
                else if (spfVmmUrl.EndsWith("VMM/Microsoft.Management.Odata.svc", StringComparison.OrdinalIgnoreCase))
                {
                    // If the input URL is just pointing at the VMM site, just switch out
                    // the ending to get the tenant VMM site url
                    // from https://localhost:8090/VMM/Microsoft.Management.Odata.svc
                    // to   https://localhost:8090/SC2012R2/VMM/<subscriptionId>/Microsoft.Management.Odata.svc

                    // Create one and grab params and create a new one with the format
                    var spfBaseUri = new Uri(spfVmmUrl);

                    // Get individual bits about URL that we need.
                    string host = spfBaseUri.Host;
                    // As in SpfAdminUrl, Uri.Port supplies the scheme default, so the port is
                    // always written out.
                    int port = spfBaseUri.Port;
                    string scheme = spfBaseUri.Scheme;

                    // Assemble URL
                    spfVmmUrl = string.Format("{0}://{1}:{2}/{3}/{4}/{5}", scheme, host, port, "SC2012R2/VMM",
                        subscriptionId.ToString().Replace("{", "").Replace("}", ""),
                        "Microsoft.Management.Odata.svc");
                }

                // A new context is built on every call, even when the same tenant asks twice.
                vmm = new CAVmm.VMM(new Uri(spfVmmUrl))
                {
                    Credentials = (!String.IsNullOrEmpty(_domain) ? new NetworkCredential(_userName, _password, _domain) : new NetworkCredential(_userName, _password))
                };
                // The lambda captures tenantUserName, so each context carries the user it was
                // built for. This handler only sets the header and does not turn on
                // PreAuthenticate, unlike the shared contexts.
                vmm.SendingRequest2 += (sender, e) => OnSendingRequestTenant(e, tenantUserName);

                vmm.IgnoreMissingProperties = true;
            }

            return vmm;
        }

        private void OnSendingRequestTenant(SendingRequest2EventArgs e, string tenantUserName)
        {
            // Each tenant context sends the user it was created for, so another tenant's call on
            // this instance does not change it.
            e.RequestMessage.SetHeader("x-ms-principal-id", tenantUserName);
        }

        public SelbeLix.WAP.SpfClient.SpfAdmin.Admin GetAdmin()
        {
            // Same double-checked creation as GetVmm, on its own field and lock, using SpfAdminUrl
            // and the same credential rule.
            if (_admin != null)
            {
                return _admin;
            }

            lock (_updateAdminLock)
            {
                if (_admin != null)
                {
                    return _admin;
                }

                _admin = new CAAdmin.Admin(new Uri(SpfAdminUrl))
                {
                    Credentials = (!String.IsNullOrEmpty(_domain) ? new NetworkCredential(_userName, _password, _domain) : new NetworkCredential(_userName, _password))
                };
                _admin.SendingRequest2 += _admin_SendingRequest2;

                _admin.IgnoreMissingProperties = true;
            }

            return _admin;
        }

        /// <summary>
        /// PreAuthenticate makes HttpWebRequest send the authorization header on later requests to
        /// the same path without first waiting for a 401 challenge. The cast relies on the context
        /// using the HttpWebRequest transport.
        /// </summary>
        void _admin_SendingRequest2(object sender, SendingRequest2EventArgs e)
        {
            ((HttpWebRequestMessage)e.RequestMessage).HttpWebRequest.PreAuthenticate = true;
        }

        public void UpdateOwner(Guid subscriptionId, string sourceVmName)
        {
            var vmm = GetVmm();
            // The name match ignores case by lowercasing both sides, and the first match anywhere
            // is used, with no stamp or owner filter. A missing VM throws before anything is
            // changed.
            var originalVm = vmm.VirtualMachines.Where(v => v.Name.ToLower() == sourceVmName.ToLower()).FirstOrDefault();
            if (originalVm == null)
            {
                throw new Exception(String.Format("VM Not Found: '{0}'. Please contact the administrator.", sourceVmName));
            }

            var clouds = vmm.Clouds.ToList();
            // FirstOrDefault gives null when no role has the subscription id.
            var userRole = vmm.UserRoles.Where(ur => ur.ID == subscriptionId).ToList().FirstOrDefault();
            originalVm.CapabilityProfile = null;

            // The owner user name is the role name up to its first underscore, with leading
            // underscores skipped by RemoveEmptyEntries: "name_suffix" and "_name_suffix" both
            // give "name".
            var userName = userRole.Name.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries)[0];
            originalVm.Owner.RoleID = userRole.ID;
            originalVm.Owner.RoleName = userRole.Name;
            originalVm.Owner.UserName = userName;

            vmm.UpdateObject(originalVm);
            var dataResponse = vmm.SaveChanges();
            // Success means the first operation response has status 204 No Content; any other code
            // throws, and the message quotes the batch status code rather than the operation's
            // own.
            if (dataResponse.FirstOrDefault().StatusCode != 204)
            {
                throw new Exception("Error occurred updating ownership of the new restored VM. Please contact the administrator. VMM Return Code:" + dataResponse.BatchStatusCode);
            }
        }

        public void UpdateOwnerAndName(Guid subscriptionId, string owner, string sourceVMName, string newVMName)
        {
            var vmm = GetVmm();
            // Here the name match is exact and case-sensitive, and Single throws when zero or
            // several VMs carry that name.
            var originalVm = vmm.VirtualMachines.Where(v => sourceVMName.Equals(v.Name)).ToList().Single();
            if (originalVm == null)
            {
                throw new Exception(String.Format("VM Not Found: '{0}'. Please contact the administrator.", sourceVMName));
            }

            var clouds = vmm.Clouds.ToList();
            // All roles are fetched and Single throws unless exactly one has the id.
            var userRole = vmm.UserRoles.ToList().Single(ur => ur.ID == subscriptionId);
            originalVm.CapabilityProfile = null;

            originalVm.Owner.RoleID = userRole.ID;
            originalVm.Owner.RoleName = userRole.Name;
            // Unlike UpdateOwner, the owner user name is the caller's value and is not derived
            // from the role name.
            originalVm.Owner.UserName = owner;
            // Equal names leave Name as it is; otherwise the VM is renamed in the same update as
            // the owner change.
            if (sourceVMName != newVMName)
            {
                originalVm.Name = newVMName;
            }

            vmm.UpdateObject(originalVm);
            var dataResponse = vmm.SaveChanges();

            if (dataResponse.FirstOrDefault().StatusCode != 204)
            {
                throw new Exception("Error occurred updating ownership of the new restored VM. Please contact the administrator. VMM Return Code:" + dataResponse.BatchStatusCode);
            }
        }

        /// <summary>
        /// Same PreAuthenticate handler as _admin_SendingRequest2, attached to the shared VMM
        /// context.
        /// </summary>
        private void SendingRequest2(object sender, SendingRequest2EventArgs e)
        {
            ((HttpWebRequestMessage)e.RequestMessage).HttpWebRequest.PreAuthenticate = true;
        }

        public static SelbeLix.WAP.SpfClient.Common.Clouds GetClouds(string xmlQuotaValue)
        {
            // Deserializes XML text into a Clouds object with XmlSerializer; malformed XML makes
            // Deserialize throw InvalidOperationException. Static, so no context or instance state
            // is involved.
            var serializer = new XmlSerializer(typeof(SelbeLix.WAP.SpfClient.Common.Clouds));
            return serializer.Deserialize(new StringReader(xmlQuotaValue)) as SelbeLix.WAP.SpfClient.Common.Clouds;
        }

        public DataContracts.SystemCenter.VMCountSummary GetVMCount(string subscriptionId, string vmName, out VirtualMachine vm)
        {
            // GetVirtualMachines already limits the list to VMs the role owns, and its errors
            // arrive as SelbeLixOpError. Counts and sums cover every owned VM, not only the named
            // one.
            var vms = GetVirtualMachines(subscriptionId).Where(v => v.Owner.RoleID == new Guid(subscriptionId)).ToList();
            // vm is the owned VM whose name matches ignoring case, or null. Nulls count as zero in
            // the sums, so CPU counts 2, null and 4 give TotalCPUCount 6.
            vm = vms.FirstOrDefault(v => v.Name.Equals(vmName, StringComparison.OrdinalIgnoreCase));
            return new DataContracts.SystemCenter.VMCountSummary
            {
                Count = vms.Count,
                TotalCPUCount = vms.Sum(v => v.CPUCount ?? 0),
                TotalMemoryMB = vms.Sum(v => v.MemoryAssignedMB ?? 0)
            };
        }

        /// <summary>
        /// Same summary without the name lookup; an owner with no VMs gives zero for all three
        /// values.
        /// </summary>
        public DataContracts.SystemCenter.VMCountSummary GetVMCount(string subscriptionId)
        {
            var vms = GetVirtualMachines(subscriptionId).Where(v => v.Owner.RoleID == new Guid(subscriptionId)).ToList();
            return new DataContracts.SystemCenter.VMCountSummary
            {
                Count = vms.Count,
                TotalCPUCount = vms.Sum(v => v.CPUCount ?? 0),
                TotalMemoryMB = vms.Sum(v => v.MemoryAssignedMB ?? 0)
            };
        }

        public SpfVmOperationResponse CreateVmFromTemplate(SpfCreateVmFromTemplateInput input)
        {
            // Runs first, through the shared context, so the tenant role already holds the
            // template and networks when the tenant context adds the VM.
            UpdateTenantUserRoleWithResources(input);
            // The VM is added through this tenant context; GetVmm() stays the shared context.
            var vmm = GetVmm(input.SubscriptionId, input.UserName);

            // StartVM asks the service to start the VM once it is created; memory and CPU count
            // are taken from the input as given.
            var vm = new VirtualMachine
            {
                StampId = input.StampId,
                CloudId = input.CloudId,
                VMTemplateId = input.TemplateId,
                Name = input.VmName,
                LocalAdminUserName = input.AdminAccount,
                LocalAdminPassword = input.Password,
                StartVM = true,
                ComputerName = input.ComputerName,
                Memory = input.MemoryMb,
                CPUCount = input.CPUCount
            };

            // A null network list leaves the VM without adapter input; otherwise each name becomes
            // one new adapter.
            if (input.Networks != null)
            {
                var adapters = InitializeVMNetworkAdapters(input.Networks);
                vm.NewVirtualNetworkAdapterInput = adapters;
            }

            // OsType decides which secret is sent: the product key for Windows, the SSH key for
            // Linux, matched ignoring case. Any other value throws before the VM is added to the
            // context.
            if (input.OsType.Equals("Windows", StringComparison.InvariantCultureIgnoreCase))
            {
                vm.ProductKey = input.ProductKey;
            }
            else if (input.OsType.Equals("Linux", StringComparison.InvariantCultureIgnoreCase))
            {
                vm.LinuxAdministratorSSHKeyString = input.SshKey;
            }
            else
            {
                throw new Exception("Unsupported OS Type: " + input.OsType);
            }

            vmm.AddToVirtualMachines(vm);
            var response = vmm.SaveChanges();

            // The job id is the request-id header of the first operation response; new Guid throws
            // if that header is missing or not a GUID.
            var jobId = new Guid(GetJobId(response.First()));

            // Re-reads the VM by the ID held on the tracked entity; when nothing is found,
            // VirtualMachineId becomes Guid.Empty.
            var createdVm = vmm.VirtualMachines.Where(v => v.StampId == input.StampId && v.ID == vm.ID).ToList().FirstOrDefault();

            return new SpfVmOperationResponse
            {
                JobId = jobId,
                SubscriptionId = input.SubscriptionId,
                VirtualMachine = new SpfVmBase(createdVm, input.SubscriptionId),
                VirtualMachineId = createdVm != null ? createdVm.ID : Guid.Empty
            };
        }

        // Ensures the tenant user role has access to the template and networks used by the new VM
        private void UpdateTenantUserRoleWithResources(SpfCreateVmFromTemplateInput input)
        {
            // GetVMTemplate throws unless the template passes its eligibility filters for this
            // stamp and cloud.
            var vmm = GetVmm();
            var template = GetVMTemplate(input.StampId, input.CloudId, input.TemplateId);
            var userRole = vmm.UserRoles.Where(ur => ur.ID == input.SubscriptionId).ToList().SingleOrDefault();

            // Grants are compared by role name; a template already granted to the role adds
            // nothing.
            if (template.GrantedToList.FirstOrDefault(g => g.RoleName == userRole.Name) == null)
            {
                var templateResource = new CAVmm.UserRoleResource
                {
                    Resource = template.ID,
                    StampId = input.StampId,
                    ResourceType = "VMTemplate"
                };
                userRole.AddResource.Add(templateResource);
                vmm.UpdateObject(userRole);
            }

            if (input.Networks != null)
            {
                foreach (var networkName in input.Networks)
                {
                    // Each network is looked up on the server by stamp and exact name, one request
                    // per name; a network already granted to the role is skipped.
                    var network = GetVmm().VMNetworks.Where(n => n.StampId == input.StampId && n.Name == networkName).FirstOrDefault();
                    if (network.GrantedToList.FirstOrDefault(g => g.RoleName == userRole.Name) == null)
                    {
                        var networkResource = new CAVmm.UserRoleResource
                        {
                            Resource = network.ID,
                            StampId = input.StampId,
                            ResourceType = "VMNetwork"
                        };
                        userRole.AddResource.Add(networkResource);
                        vmm.UpdateObject(userRole);
                    }
                }
            }

            // One SaveChanges sends every resource added above. Marking the same role with
            // UpdateObject several times leaves it marked once.
            vmm.SaveChanges();
        }

        public CAVmm.UserRole CreateOrUpdateTenant(Guid stampId, Guid cloudId, Guid subscriptionId, string userName, int? vpnConnectionMaximum = null, string newPermissionsCsv = null)
        {
            CAAdmin.Tenant tenant = null;
            try
            {
                // A failing tenant lookup is treated like a missing tenant, so any error here
                // leads to a CreateTenant attempt; either way the call continues to
                // UpdateTenantUserRole.
                tenant = GetAdmin().Tenants.Where(t => t.ID == subscriptionId).ToList().FirstOrDefault();
            }
            catch (Exception)
            {
            }

            if (tenant == null)
            {
                // The tenant is created with the subscription id as both its ID and SubscriptionID
                // and userName as its name.
                CreateTenant(subscriptionId, userName);
            }

            return UpdateTenantUserRole(stampId, cloudId, subscriptionId, vpnConnectionMaximum, newPermissionsCsv);
        }

        public CAVmm.UserRole UpdateTenantUserRole(Guid stampId, Guid cloudId, Guid subscriptionId, int? vpnConnectionMaximum = null, string newPermissionsCsv = null)
        {
            CAVmm.UserRole userRole = null;
            try
            {
                // As in CreateOrUpdateTenant, a failing lookup is treated as a missing role.
                userRole = GetVmm().UserRoles.Where(ur => ur.ID == subscriptionId).ToList().FirstOrDefault();
            }
            catch (Exception)
            {
            }

            if (userRole == null)
            {
                // A missing role leads to linking the stamp to the tenant in the Admin service
                // before the role update runs.
                AssignStampToTenant(subscriptionId, stampId);
            }

            UpdateUserRole(stampId, cloudId, subscriptionId, vpnConnectionMaximum, newPermissionsCsv);

            // Re-reads the role after the update; Single throws if it still does not exist.
            return GetVmm().UserRoles.Where(ur => ur.ID == subscriptionId).ToList().Single();
        }

        public void UpdateUserRole(Guid stampId, Guid cloudId, Guid subscriptionId, int? vpnConnectionMaximum, string newPermissionsCsv)
        {
            // Single throws unless exactly one role has the subscription id. Cloud scope, network
            // quota and permissions are handled in turn, and requiresUpdate gates the single save
            // at the end.
            var userRole = GetVmm().UserRoles.Where(ur => ur.ID == subscriptionId).ToList().Single();
            bool requiresUpdate = false;

            CAVmm.UserRoleScope scope = null;
            if (userRole.Quotas != null)
            {
                scope =
                    userRole.Quotas.Where(q => q.Scope == cloudId && q.ScopeType == "Cloud").ToList().FirstOrDefault();
            }
            // A missing scope for this cloud is added through AddScope, not by editing Quotas.
            if (scope == null)
            {
                scope = new CAVmm.UserRoleScope();
                scope.Scope = cloudId;
                scope.ScopeType = "Cloud";
                scope.StampId = stampId;

                userRole.AddScope.Add(scope);
                requiresUpdate = true;
            }

            // Add VM Network quota to tenant
            CAVmm.VMNetworkQuota quota = null;
            // Looks for an existing network quota on this stamp.
            if (userRole.VMNetworkQuota != null)
            {
                quota = userRole.VMNetworkQuota.Where(n => n.StampId == stampId).ToList().FirstOrDefault();
            }
            if (quota == null)
            {
                quota = new CAVmm.VMNetworkQuota();
                quota.StampId = stampId;
                // When none exists, VPNConnectionMaximum is the caller's value or 99 when null,
                // and the collection is replaced by one holding this quota alone.
                quota.VPNConnectionMaximum = vpnConnectionMaximum.HasValue ? vpnConnectionMaximum.Value : 99;

                userRole.VMNetworkQuota = new ObservableCollection<CAVmm.VMNetworkQuota>(new CAVmm.VMNetworkQuota[] { quota });
                requiresUpdate = true;
            }

            // Update User role Permissions
            var permissionInput = new CAVmm.UserRolePermission();
            var existingPermissions = userRole.Permission.ToList();

            var newPermissionsList = new List<string>();
            // Null means the full default permission set; a caller's list replaces it entirely
            // rather than adding to it. Empty entries are dropped, so "Start,,Stop" gives Start
            // and Stop.
            newPermissionsCsv = newPermissionsCsv ??
                                "Create,PauseAndResume,Start,Stop,AllowLocalAdmin,RemoteConnect,Remove,Shutdown,Checkpoint,Store,Save,Author,CanShare,CanReceive,CreateFromVHDOrTemplate,CheckpointRestoreOnly,AuthorVMNetwork";
            foreach (var pname in newPermissionsCsv.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                newPermissionsList.Add(pname);
            }

            if (existingPermissions != newPermissionsList)
            {
                permissionInput.Permission = new ObservableCollection<string>(newPermissionsList);
                permissionInput.StampId = stampId;

                // The description records the update time in UTC, and the new permissions go in as
                // a single PermissionInput entry for this stamp.
                userRole.Description = "Updated by VConnect: " + DateTime.UtcNow;
                userRole.PermissionInput.Add(permissionInput);
                requiresUpdate = true;
            }

            if (requiresUpdate)
            {
                // Saved through the shared context, whatever tenant calls came before.
                GetVmm().UpdateObject(userRole);
                GetVmm().SaveChanges();
            }
        }


        //Updates the VM resources
        public SpfVmOperationResponse UpdateVmSize(Guid stampId, Guid subscriptionId, Guid virtualMachineId, byte cpuCount, int memory, bool? dynamicMemoryEnabled, int? dynamicMemoryMin, int? dynamicMemoryMax, string userName)
        {
            return ExecuteVmOperation(stampId,
                subscriptionId,
                virtualMachineId,
                (vmm, vm) =>
                {
                    // CPU count and memory are written on every call. dynamicMemoryEnabled null
                    // leaves dynamic memory settings as they are; true enables it and sets both
                    // bounds only when min and max are both given; false disables it and clears
                    // both bounds.
                    vm.CPUCount = cpuCount;
                    vm.Memory = memory;
                    if (dynamicMemoryEnabled != null)
                    {
                        vm.DynamicMemoryEnabled = dynamicMemoryEnabled.Value;
                        if (dynamicMemoryEnabled.Value)
                        {
                            if (dynamicMemoryMax != null && dynamicMemoryMin != null)
                            {
                                vm.DynamicMemoryMaximumMB = dynamicMemoryMax.Value;
                                vm.DynamicMemoryMinimumMB = dynamicMemoryMin.Value;
                            }
                        }
                        else
                        {
                            vm.DynamicMemoryEnabled = false;
                            vm.DynamicMemoryMaximumMB = null;
                            vm.DynamicMemoryMinimumMB = null;
                        }
                    }

                    vmm.UpdateObject(vm);
                },
                String.Format("Updating Virtual Machine Size. Input: {0} cores, {1} MB memory", cpuCount, memory),
                "UpdateVMSize", userName);
        }

        public SpfVmOperationResponse UpdateVirtualMachineTagAndDesc(Guid stampId, Guid subscriptionId, Guid vmId, string tag, string description)
        {
            return ExecuteVmOperation(stampId,
                subscriptionId,
                vmId,
                (vmm, vm) =>
                {
                    // A null tag or description keeps the current value, while an empty string
                    // overwrites it. The change runs through a tenant context built with no user
                    // name.
                    if (tag != null)
                    {
                        vm.Tag = tag;
                    }

                    if (description != null)
                    {
                        vm.Description = description;
                    }

                    vmm.UpdateObject(vm);
                },
                String.Format("Updating Virtual Machine Size"),
                "UpdateVM", null);
        }
        private ObservableCollection<NewVMVirtualNetworkAdapterInput> InitializeVMNetworkAdapters(List<string> networks)
        {
            // One adapter per name, in list order; duplicate names give duplicate adapters, and a
            // null list gives an empty collection.
            var adapters = new ObservableCollection<NewVMVirtualNetworkAdapterInput>();
            if (networks != null)
            {
                for (var index = 0; index < networks.Count; index++)
                {
                    adapters.Add(new NewVMVirtualNetworkAdapterInput()
                    {
                        VMNetworkName = networks[index]
                    });
                }
            }

            return adapters;
        }

        private VMTemplate GetVMTemplate(Guid stampId, Guid? cloudId, Guid templateId)
        {
            // Eligibility runs on the server: same stamp, cloud unset or equal to cloudId, public,
            // enabled, customizable, not temporary, and Windows or Linux. The id match runs in
            // memory, so First throws InvalidOperationException when the template is not among the
            // eligible ones. GrantedToList is expanded for the grant check in
            // UpdateTenantUserRoleWithResources.
            return GetVmm().VMTemplates.Expand("GrantedToList").Where(t =>
                t.StampId == stampId &&
                (t.CloudID == null || t.CloudID == cloudId) &&
                t.Accessibility == "Public" &&
                t.Enabled == true &&
                t.IsCustomizable == true &&
                t.IsTemporaryTemplate != true &&
                (t.OSType == "Windows" || t.OSType == "Linux")).ToList().First(t => t.ID == templateId);
        }

        public List<SpfVmCloudVmTemplate> GetVmTemplates(Guid stampId, Guid? cloudId)
        {
            var vmTemplates = new List<SpfVmCloudVmTemplate>();
            // Uses the same eligibility filters as GetVMTemplate, so every template listed here is
            // also one GetVMTemplate accepts. DisplayName and Name both take the template name,
            // and IsWindowsServer is true for any Windows OS type.
            foreach (var item in GetVmm().VMTemplates
                .Where(t =>
                    t.StampId == stampId &&
                    (t.CloudID == null || t.CloudID == cloudId) &&
                    t.Accessibility == "Public" &&
                    t.Enabled == true &&
                    t.IsCustomizable == true &&
                    t.IsTemporaryTemplate != true &&
                    (t.OSType == "Windows" || t.OSType == "Linux")).ToList())
            {
                var template = new SpfVmCloudVmTemplate()
                {
                    AdminAccount = item.Admin,
                    Description = item.Description,
                    DisksCount = item.VirtualHardDisks.Count,
                    DisplayName = item.Name,
                    Generation = item.Generation,
                    Id = item.ID,
                    MemoryMb = item.Memory,
                    Name = item.Name,
                    OsType = item.OSType,
                    ProcessorsCount = item.CPUCount,
                    Type = "Template",
                    OperatingSystem = new SpfVmTemplateOperatingSystem()
                    {
                        Name = item.OperatingSystemInstance.Name,
                        Description = item.OperatingSystemInstance.Description,
                        OsType = item.OperatingSystemInstance.OSType,
                        Architecture = item.OperatingSystemInstance.Architecture,
                        Edition = item.OperatingSystemInstance.Edition,
                        IsWindowsServer =
                            item.OperatingSystemInstance.OSType.Equals("Windows", StringComparison.OrdinalIgnoreCase),
                        ProductType = item.OperatingSystemInstance.ProductType,
                        Version = item.OperatingSystemInstance.Version
                    }
                };

                // Copies each template adapter's network name, id, adapter type and network id
                // into the template's network list.
                foreach (var network in item.VirtualNetworkAdapters)
                {
                    template.Networks.Add(new SpfVmTemplateNetwork()
                    {
                        Name = network.VMNetworkName,
                        Id = network.ID,
                        Type = network.VirtualNetworkAdapterType,
                        VirtualNetworkId = network.VMNetworkId
                    });
                }

                vmTemplates.Add(template);
            }

            return vmTemplates;
        }

        public List<SpfNetworkModel> GetNetworks(Guid stampId, Guid tenantSubscriptionId, string networkName = null)
        {
            List<SpfNetworkModel> logicalNetworks = new List<SpfNetworkModel>();
            var vmm = GetVmm();
            var networkList = vmm.VMNetworks.Expand("GrantedToList");

            string namePattern = null;
            if (String.IsNullOrEmpty(networkName))
            {
                namePattern = string.Format("{0}", tenantSubscriptionId);
            }
            namePattern = string.Format("{0}:{1}", tenantSubscriptionId, networkName);

            // Enabled networks on the stamp whose name contains namePattern as a substring are
            // fetched, with grants expanded for the check below.
            var networks = networkList.Where(network =>
                network.Enabled == true &&
                network.StampId == stampId &&
                network.Name.Contains(namePattern)

            ).ToList();

            foreach (var net in networks)
            {
                // One subnet query per network and one pool query per subnet, so the request count
                // grows with the number of networks and subnets.
                var subnetList = vmm.VMSubnets.Where(s => s.StampId == stampId && s.VMNetworkId == net.ID).ToList();
                List<SpfSubnetModel> subnets = new List<SpfSubnetModel>();
                foreach (VMSubnet networkSubnet in subnetList)
                {
                    var poolList = vmm.StaticIPAddressPools.Where(ip =>
                        ip.StampId == stampId &&
                        ip.VMSubnetId == networkSubnet.ID
                        ).ToList();
                    // A subnet without a static pool is left out, and with several pools only the
                    // first is reported. NumIps is TotalAddresses cast to int, and .Value throws
                    // when TotalAddresses is null.
                    if (poolList.Count != 0)
                    {
                        var pool = poolList[0];
                        var subnet = new SpfSubnetModel()
                        {
                            SubnetName = pool.Name,
                            SubnetMask = networkSubnet.Subnet,
                            StartingIP = pool.IPAddressRangeStart,
                            NumIps = (int)pool.TotalAddresses.Value
                        };

                        subnets.Add(subnet);
                    }
                }

                // Owned networks are added and skip the grant check, so a network that is both
                // owned and granted appears once.
                if (net.Owner.RoleID != null && net.Owner.RoleID == tenantSubscriptionId)
                {
                    var vmn = new SpfNetworkModel()
                    {
                        Name = net.Name,
                        Description = net.Description,
                        Id = net.ID,
                        LogicalNetworkName = net.LogicalNetworkName,
                        LogicalNetworkId = net.LogicalNetworkId.ToString(),
                        CreatedOrUpdatedBy = net.Owner.UserName
                    };
                    vmn.SpfSubnets.AddRange(subnets);
                    logicalNetworks.Add(vmn);
                    continue;
                }

                // Check if network is granted
                bool isGranted = net.GrantedToList.FirstOrDefault(gn => gn.RoleID.HasValue && gn.RoleID.GetValueOrDefault() == tenantSubscriptionId) != null;
                if (isGranted)
                {
                    var vmn = new SpfNetworkModel()
                    {
                        Name = net.Name,
                        Description = net.Description,
                        Id = net.ID,
                        LogicalNetworkName = net.LogicalNetworkName,
                        LogicalNetworkId = net.LogicalNetworkId.ToString(),
                        CreatedOrUpdatedBy = net.Owner.UserName
                    };
                    vmn.SpfSubnets.AddRange(subnets);
                    logicalNetworks.Add(vmn);
                }
            }

            return logicalNetworks;
        }

        public List<SpfNetworkModel> GetLogicalNetworks(Guid stampId, Guid cloudId)
        {
            // Empty GUIDs are rejected with ArgumentNullException naming the parameter.
            if (stampId.Equals(Guid.Empty))
            {
                throw new ArgumentNullException("stampId");
            }

            if (cloudId.Equals(Guid.Empty))
            {
                throw new ArgumentNullException("cloudId");
            }

            // Get the cloud by its id from VMM
            Cloud cloud = GetVmm().Clouds.Expand("LogicalNetworks").Where(c => c.ID == cloudId).ToList().FirstOrDefault();

            // A missing cloud throws InvalidOperationException with the text CloudMustExist.
            if (cloud == null)
            {
                throw new InvalidOperationException("CloudMustExist");
            }

            // Returns each logical network linked to the cloud with its id, name and description
            // only.
            return (from network in cloud.LogicalNetworks
                    select new SpfNetworkModel
                    {
                        Id = network.ID,
                        Name = network.Name,
                        Description = network.Description
                    }).ToList();
        }

        public List<SpfNetworkModel> GetPlanNetworks(Guid stampId, Guid cloudId)
        {
            if (stampId.Equals(Guid.Empty))
            {
                throw new ArgumentNullException("stampId");
            }

            if (cloudId.Equals(Guid.Empty))
            {
                throw new ArgumentNullException("cloudId");
            }

            var vmm = GetVmm();

            Cloud cloud = vmm.Clouds.Expand("LogicalNetworks").Where(c => c.ID == cloudId).ToList().FirstOrDefault();

            if (cloud == null)
            {
                throw new InvalidOperationException("CloudMustExist");
            }

            // The cloud's logical network ids, used below to keep only networks that belong to
            // this cloud.
            var logicalNetworkIds = cloud.LogicalNetworks.Select(n => n.ID).ToList();

            // The server returns enabled networks on the stamp owned by
            // SCAdminConstants.AdministratorRoleID; membership in the cloud's logical networks is
            // checked in memory, and networks without a logical network id are dropped.
            return (from vmNetwork in vmm.VMNetworks.Where(n =>
                n.StampId == stampId &&
                n.Enabled == true &&
                n.Owner != null &&
                n.Owner.RoleID.Equals(SCAdminConstants.AdministratorRoleID)).ToList()
                    .Where(vmNetwork =>
                    (vmNetwork.LogicalNetworkId.HasValue) &&
                     (logicalNetworkIds.Contains(vmNetwork.LogicalNetworkId.GetValueOrDefault())))

                    select new SpfNetworkModel
                    {
                        Id = vmNetwork.ID,
                        Name = vmNetwork.Name,
                        Description = vmNetwork.Description,
                        Owner = vmNetwork.Owner != null ? vmNetwork.Owner.UserName : string.Empty,
                        UserRole = vmNetwork.Owner != null ? vmNetwork.Owner.RoleName : string.Empty
                    }).ToList();

        }

        public List<VMSubnet> GetSpfVmCloudNetworkSubnets(Guid stampId, Guid cloudId, Guid networkId)
        {
            if (stampId.Equals(Guid.Empty))
            {
                throw new ArgumentNullException("stampId");
            }

            if (cloudId.Equals(Guid.Empty))
            {
                throw new ArgumentNullException("cloudId");
            }

            // Returns every subnet of the network on this stamp as a list, which is empty when the
            // network has none.
            var networkSubnets = GetVmm().VMSubnets.Where(s => s.StampId == stampId && s.VMNetworkId == networkId);

            if (networkSubnets == null)
            {
                return null;
            }

            return networkSubnets.ToList();
        }

        // In Plan Network, there will be only one SPF VMNetwork owned by the Admin.
        // Each network can have multiple VMSubnets (with their own StaticIPAddressPool).
        public List<VMSubnet> PlanSpfNetworkSubnets(Guid stampId, Guid cloudId, string networkName)
        {
            var networkSubnets = new List<VMSubnet>();

            // Throws for empty ids or a missing cloud, as GetPlanNetworks does; a name that
            // matches no plan network gives an empty list, not null.
            var networks = GetPlanNetworks(stampId, cloudId);
            var vmNetwork = networks.FirstOrDefault(n => n.Name == networkName);

            if (vmNetwork != null)
            {
                var vmm = GetVmm();

                networkSubnets = vmm.VMSubnets.Where(s => s.StampId == stampId && s.VMNetworkId == vmNetwork.Id).ToList();
            }

            return networkSubnets;
        }

        public List<SpfVmCloudStamp> GetSpfVmCloudStamps()
        {
            try
            {
                var stampList = new List<SpfVmCloudStamp>();

                // One Admin request lists the stamps, then one VMM request per stamp lists its
                // clouds; ids are returned as strings.
                foreach (var item in GetAdmin().Stamps)
                {
                    SpfVmCloudStamp vmStamp = new SpfVmCloudStamp
                    {
                        StampId = item.ID.ToString(),
                        StampName = item.Name
                    };
                    // Clouds are matched to the stamp by StampId on the server.
                    foreach (var cloud in GetVmm().Clouds.Where(c => c.StampId == item.ID))
                    {
                        vmStamp.VmmClouds.Add(new SpfVmCloudVmmCloud() { CloudId = cloud.ID.ToString(), CloudName = cloud.Name });
                    }
                    stampList.Add(vmStamp);
                }

                return stampList;
            }
            catch (Exception ex)
            {
                string excString = ex.Message;
                if ((ex.InnerException != null) && (ex.InnerException is DataServiceClientException))
                {
                    // A 401 from the service is reported as invalid credentials, and every other
                    // error keeps its message. Both are logged and rethrown as SelbeLixOpError.
                    if ((ex.InnerException as DataServiceClientException).StatusCode == 401)
                    {
                        excString = "Unable to access server. Invalid credentials.";
                    }
                }

                EventLogLogger.LogError(excString);
                throw new SelbeLixOpError(excString);
            }
        }

        /// <summary>
        /// Pause sends the Suspend command. Each power method below differs only in the
        /// SpfVMCommand value placed in Operation; ExecuteVmOperation saves the change and returns
        /// the job id.
        /// </summary>
        public SpfVmOperationResponse PauseVm(Guid stampId, Guid subscriptionId, Guid virtualMachineId, string tenantUserName)
        {
            return ExecuteVmOperation(stampId,
                subscriptionId,
                virtualMachineId,
                (vmm, vm) =>
                {
                    vm.Operation = SpfVMCommand.Suspend.ToString();
                    vmm.UpdateObject(vm);
                },
                String.Format("Pause virtual machine: '{0}'", virtualMachineId),
                "PauseVM", tenantUserName);
        }

        public SpfVmOperationResponse ResumeVm(Guid stampId, Guid subscriptionId, Guid virtualMachineId, string tenantUserName)
        {
            return ExecuteVmOperation(stampId,
                subscriptionId,
                virtualMachineId,
                (vmm, vm) =>
                {
                    vm.Operation = SpfVMCommand.Resume.ToString();
                    vmm.UpdateObject(vm);
                },
                String.Format("Resume virtual machine: '{0}'", virtualMachineId),
                "ResumeVM", tenantUserName);
        }

        public SpfVmOperationResponse StopVm(Guid stampId, Guid subscriptionId, Guid virtualMachineId, string tenantUserName)
        {
            return ExecuteVmOperation(stampId,
                subscriptionId,
                virtualMachineId,
                (vmm, vm) =>
                {
                    vm.Operation = SpfVMCommand.Stop.ToString();
                    vmm.UpdateObject(vm);
                },
                String.Format("Stop virtual machine: '{0}'", virtualMachineId),
                "StopVM", tenantUserName);
        }

        public SpfVmOperationResponse ShutdownVm(Guid stampId, Guid subscriptionId, Guid virtualMachineId, string tenantUserName)
        {
            return ExecuteVmOperation(stampId,
                subscriptionId,
                virtualMachineId,
                (vmm, vm) =>
                {
                    vm.Operation = SpfVMCommand.Shutdown.ToString();
                    vmm.UpdateObject(vm);
                },
                String.Format("Stop virtual machine: '{0}'", virtualMachineId),
                "ShutdownVM", tenantUserName);
        }

        public SpfVmOperationResponse StartVm(Guid stampId, Guid subscriptionId, Guid virtualMachineId, string tenantUserName)
        {
            return ExecuteVmOperation(stampId,
              subscriptionId,
              virtualMachineId,
              (vmm, vm) =>
              {
                  vm.Operation = SpfVMCommand.Start.ToString();
                  vmm.UpdateObject(vm);
              },
              String.Format("Start virtual machine: '{0}'", virtualMachineId),
              "StartVM", tenantUserName);
        }

        public SpfVmOperationResponse DeleteVm(Guid stampId, Guid subscriptionId, Guid virtualMachineId, string userName)
        {
            return ExecuteVmOperation(stampId,
                 subscriptionId,
                 virtualMachineId,
                 (vmm, vm) =>
                 {
                     // Deletion only marks the VM; the SaveChanges in ExecuteVmOperation sends the
                     // delete and yields the job id.
                     vmm.DeleteObject(vm);
                 },
                 String.Format("Delete virtual machine: '{0}'", virtualMachineId),
                 "DeleteVM", userName);
        }

        // Delete VMNetwork from specified spfstamp (id)
        public SpfVMNetworkOperationResponse DeleteSpfVMNetwork(Guid stampId, Guid subscriptionId, Guid spfNetworkId, string tenantUserName)
        {
            // Runs in a tenant context for tenantUserName; a network not found on this stamp
            // throws before anything is deleted.
            var vmm = GetVmm(subscriptionId, tenantUserName);

            var vmNetwork = vmm.VMNetworks.Where(n => n.StampId == stampId && n.ID == spfNetworkId).FirstOrDefault();

            if (vmNetwork == null)
            {
                throw new Exception(string.Format("VMNetwork Not Found. VMNetwork Id: {0}, Subscription: {1}", spfNetworkId, subscriptionId));
            }

            var networkSubnets = vmm.VMSubnets.Where(s => s.StampId == stampId && s.VMNetworkId == spfNetworkId);

            if (networkSubnets != null)
            {
                // Each subnet is removed with its pool by DeleteSubnet, which saves on its own, so
                // subnets are gone before the network delete is sent.
                foreach (VMSubnet networkSubnet in networkSubnets)
                {
                    DeleteSubnet(networkSubnet, stampId, vmm);
                }
            }

            vmm.DeleteObject(vmNetwork);

            // The job id comes from this last save, the one that deletes the network.
            var response = vmm.SaveChanges();

            var jobId = Guid.Parse(GetJobId(response.First()));

            return new SpfVMNetworkOperationResponse()
            {
                JobId = jobId,
                SubscriptionId = subscriptionId,
                VMNetworkId = spfNetworkId
            };
        }

        public SpfVMNetworkOperationResponse CreateOrUpdateSpfVMNetwork(Guid stampId, Guid subscriptionId, SpfNetworkModel input, bool isCreateMode)
        {
            // isCreateMode picks create or update; both run in a tenant context named by
            // input.CreatedOrUpdatedBy.
            if (isCreateMode)
            {
                return CreateSpfVMNetwork(stampId, subscriptionId, input);
            }

            return UpdateSpfVMNetwork(stampId, subscriptionId, input);
        }

        // Create VMNetwork in specified spfstamp (id)
        public SpfVMNetworkOperationResponse CreateSpfVMNetwork(Guid stampId, Guid subscriptionId, SpfNetworkModel input)
        {
            var vmm = GetVmm(subscriptionId, input.CreatedOrUpdatedBy);

            // Single throws unless exactly one role has the subscription id.
            var userRole = vmm.UserRoles.Where(ur => ur.ID == subscriptionId).Single();
            if (userRole == null)
            {
                throw new Exception(String.Format("Required UserRole with ID '{0}' is not found for assigning as VM owner", subscriptionId));
            }
            // As in UpdateOwner, the owner user name is the role name up to its first underscore.
            var userName = userRole.Name.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries)[0];

            // Create VMNetwork in the \VMM
            VMNetwork network = new VMNetwork
            {
                Name = input.Name,
                StampId = stampId,
                Description = input.Description,
                LogicalNetworkId = Guid.Parse(input.LogicalNetworkId)
            };

            var userAndRole = new UserAndRole()
            {
                RoleID = userRole.ID,
                RoleName = userRole.Name,
                UserName = userName
            };
            network.Owner = userAndRole;

            // The network is added and saved before any subnet, since each subnet refers to it
            // through network.ID.
            vmm.AddObject("VMNetworks", network);

            var response = vmm.SaveChanges();

            // Create VMSubnets and StaticIPAddressPools under the VMNetwork
            foreach (var subnet in input.SpfSubnets)
            {
                AddSubnet(subnet, vmm, stampId, network);
            }
            // The job id comes from the network save; the subnet and pool saves made by AddSubnet
            // do not contribute to it.
            var jobId = new Guid(GetJobId(response.First()));

            // The network is re-read for its logical network name; if it is not found, the id
            // becomes Guid.Empty and the name empty.
            var spfNetwork = vmm.VMNetworks.Where(n => n.StampId == stampId && n.ID == network.ID).FirstOrDefault();

            return new SpfVMNetworkOperationResponse
            {
                JobId = jobId,
                SubscriptionId = subscriptionId,
                VMNetworkId = spfNetwork != null ? spfNetwork.ID : Guid.Empty,
                LogicalNetworkName = spfNetwork != null ? spfNetwork.LogicalNetworkName : string.Empty
            };
        }

        // Update VMNetwork in specified spfstamp (id)
        public SpfVMNetworkOperationResponse UpdateSpfVMNetwork(Guid stampId, Guid subscriptionId, SpfNetworkModel input)
        {
            var vmm = GetVmm(subscriptionId, input.CreatedOrUpdatedBy);

            // Load existing network
            var network = vmm.VMNetworks.Where(v => v.StampId == stampId && v.ID == input.Id).FirstOrDefault();

            // update VMNetwork
            network.Description = input.Description;
            // Only the name and description change; logical network and owner stay as they were.
            network.Name = input.Name;

            vmm.UpdateObject(network);
            var response = vmm.SaveChanges();


            //// Update VMSubnets
            foreach (var subnet in input.SpfSubnets)
            {
                // Current subnets are re-read for each input subnet, and any whose mask is absent
                // from the input is deleted, so the input masks decide which subnets remain.
                var networkSubnets = vmm.VMSubnets.Where(s => s.StampId == stampId && s.VMNetworkId == input.Id).ToList();

                foreach (VMSubnet networkSubnet in networkSubnets)
                {
                    // Delete subnet if subnetmask no longer exist in spfnetwork
                    if (!input.SpfSubnets.Exists(s => s.SubnetMask == networkSubnet.Subnet))
                    {
                        DeleteSubnet(networkSubnet, stampId, vmm);
                    }
                }

                // An input mask that matches no existing subnet is added once; one that matches
                // has its pool updated.
                var existingSubnet = networkSubnets.FirstOrDefault(s => s.Subnet == subnet.SubnetMask);

                // Matching is by subnet mask text, compared exactly.
                if (existingSubnet == null)
                {
                    AddSubnet(subnet, vmm, stampId, network);
                }
                else
                {
                    UpdateSubnetPool(subnet, existingSubnet, stampId, vmm);
                }
            }

            // The job id comes from the network update save, not from the subnet changes.
            var jobId = new Guid(GetJobId(response.First()));
            return new SpfVMNetworkOperationResponse
            {
                JobId = jobId,
                SubscriptionId = subscriptionId,
                VMNetworkId = input.Id,
                LogicalNetworkName = network.LogicalNetworkName
            };
        }

        public void AddSubnet(SpfSubnetModel subnet, VMM vmm, Guid stampId, VMNetwork network)
        {
            // Create a VMSubnet for address allocation (exclude address of VMs)
            VMSubnet vmSubnet = new VMSubnet
            {
                Name = subnet.SubnetName,
                StampId = stampId,
                Subnet = subnet.SubnetMask,
                VMNetworkId = network.ID
            };

            // The subnet is saved on its own first; the pool below refers to it through
            // VMSubnetId.
            vmm.AddToVMSubnets(vmSubnet);
            vmm.SaveChanges();

            // Create static IP address pool in the SCVMM
            string[] ipParts = subnet.StartingIP.Trim().Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            // The pool holds NumIps addresses from the start, carried into the higher octets.
            long endIp = ((Int64.Parse(ipParts[0]) * 256 + Int64.Parse(ipParts[1])) * 256 + Int64.Parse(ipParts[2])) * 256 + Int64.Parse(ipParts[3]) + subnet.NumIps - 1;
            // With start octets 10, 0, 0, 250 and NumIps 10 the sum is 167772160 + 250 + 9 =
            // 167772419, which the shifts and masks split into octets 10, 0, 1, 3. NumIps 1 gives
            // an end equal to the start. A non-numeric octet throws FormatException, and fewer
            // than four parts throw IndexOutOfRangeException.
            string endIpAddress = string.Format("{0}.{1}.{2}.{3}", endIp >> 24 & 255, endIp >> 16 & 255, endIp >> 8 & 255, endIp & 255);

            // For the SPF, there is only a single pool for the network. The vmSubnet will point to this pool
            StaticIPAddressPool staticIpAddressPool = new StaticIPAddressPool
            {
                Name = string.Format("{0}-Pool-1", subnet.SubnetName),
                IPAddressRangeStart = subnet.StartingIP,
                IPAddressRangeEnd = endIpAddress,
                VMSubnetId = vmSubnet.ID,
                Subnet = subnet.SubnetMask,
                StampId = stampId
            };

            // Saved separately, so a failure here leaves the subnet from the first save in place.
            vmm.AddToStaticIPAddressPools(staticIpAddressPool);
            vmm.SaveChanges();
        }

        public void UpdateSubnetPool(SpfSubnetModel subnet, VMSubnet existingSubnet, Guid stampId, VMM vmm)
        {
            // Same end-address rule as AddSubnet.
            string[] ipParts = subnet.StartingIP.Trim().Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            // The pool holds NumIps addresses from the start, carried into the higher octets.
            long endIp = ((Int64.Parse(ipParts[0]) * 256 + Int64.Parse(ipParts[1])) * 256 + Int64.Parse(ipParts[2])) * 256 + Int64.Parse(ipParts[3]) + subnet.NumIps - 1;
            string endIpAddress = string.Format("{0}.{1}.{2}.{3}", endIp >> 24 & 255, endIp >> 16 & 255, endIp >> 8 & 255, endIp & 255);

            // Only the first pool of the subnet on this stamp is changed: its name and both ends
            // of its range; the subnet mask is not touched.
            var pool = vmm.StaticIPAddressPools.Where(p => p.StampId == stampId && p.VMSubnetId == existingSubnet.ID).FirstOrDefault();
            if (pool != null)
            {
                pool.Name = string.Format("{0}-Pool-1", subnet.SubnetName);
                pool.IPAddressRangeStart = subnet.StartingIP;
                pool.IPAddressRangeEnd = endIpAddress;

                // A subnet without a pool is left as it is.
                vmm.UpdateObject(pool);
                vmm.SaveChanges();
            }
        }

        public void DeleteSubnet(VMSubnet subnet, Guid stampId, VMM vmm)
        {
            // The pool and subnet deletes go out in one SaveChanges, pool first; a subnet without
            // a pool is deleted alone.
            var pool = vmm.StaticIPAddressPools.Where(p => p.StampId == stampId && p.VMSubnetId == subnet.ID).FirstOrDefault();
            if (pool != null)
            {
                vmm.DeleteObject(pool);
            }

            vmm.DeleteObject(subnet);
            vmm.SaveChanges();
        }

        public SpfVmOperationResponse RestartVm(Guid stampId, Guid subscriptionId, Guid virtualMachineId, string tenantUserName)
        {
            return ExecuteVmOperation(stampId,
                subscriptionId,
                virtualMachineId,
                (vmm, vm) =>
                {
                    // Restart sends the Reset command.
                    vm.Operation = SpfVMCommand.Reset.ToString();
                    vmm.UpdateObject(vm);
                },
                String.Format("RestartVM virtual machine: '{0}'", virtualMachineId),
                "RestartVM", tenantUserName);
        }

        public SpfVmOperationResponse RepairVm(Guid stampId, Guid subscriptionId, Guid virtualMachineId, string operation)
        {
            return ExecuteVmOperation(stampId,
                subscriptionId,
                virtualMachineId,
                (vmm, vm) =>
                {
                    vm.Operation = "Repair";
                    // Dismiss or Retry is chosen ignoring case; any other value throws inside the
                    // action, before SaveChanges, so nothing is sent.
                    if (operation.Equals("Dismiss", StringComparison.OrdinalIgnoreCase))
                    {
                        vm.Dismiss = true;
                    }
                    else if (operation.Equals("Retry", StringComparison.OrdinalIgnoreCase))
                    {
                        vm.Retry = true;
                    }
                    else
                    {
                        throw new Exception(String.Format("Not supported operation: {0}", operation));
                    }
                    vmm.UpdateObject(vm);
                },
                String.Format("Repair virtual machine: '{0}', operation: '{1}'", virtualMachineId, operation),
                "RepairVM", null);
        }

        public byte[] GetRdpFileForDesktopConnect(string ipAddress)
        {
            byte[] rdpFileContent = null;
            // Builds a one-line RDP file, "full address:s:" followed by the address, as UTF-8
            // bytes; a null or empty address gives null.
            if (!String.IsNullOrEmpty(ipAddress))
            {
                rdpFileContent = Encoding.UTF8.GetBytes(String.Format(CultureInfo.InvariantCulture, "full address:s:{0}", ipAddress));
            }
            return rdpFileContent;
        }

        public byte[] GetRdpFileForConsoleConnect(Guid stampId, Guid subscriptionId, Guid virtualMachineId, string vmName)
        {
            // Windows File Name does not support any of these characters \ / : * ? " < > |
            // Replacing VMName with the special charcacters with "-"
            vmName = Regex.Replace(UrlDecode(vmName), "[^a-zA-Z0-9]+", "-") + "-ConsoleConnect";

            // Runs of characters outside A-Z, a-z and 0-9 each become one hyphen, so "web 01:test"
            // becomes "web-01-test-ConsoleConnect".
            try
            {
            var vmm = GetVmm();

            // The VM is read through the shared context; First throws when no VM matches, and the
            // catch below replaces that with the generic download error. The link is the VM's
            // VMConnection edit link, or null when VMConnection is null.
            var uri = vmm.VirtualMachines.Where(vm => vm.StampId == stampId && vm.ID == virtualMachineId).ToList().First().VMConnection?.EditLink;

            // .Result blocks the caller until the download finishes.
            return CreateRdpFileFromUri(vmm, uri).Result;
        }
            catch (Exception e)
            {
                // Every failure, whatever its cause, becomes the same message, and the caught
                // exception is not attached.
                throw new Exception("Failed To Download RDP File From Host");
            }
        }

        private string UrlDecode(string s)
        {
            return s;
        }

        private async Task<byte[]> CreateRdpFileFromUri(VMM vmm, Uri requestUri)
        {
            // Note Console Connect requires application/x-rdp

            byte[] rdpFileContent = null;
            // The request goes through HttpWebRequest rather than the data service context,
            // carrying that context's credentials and asking for application/x-rdp.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestUri);
            request.Credentials = vmm.Credentials;
            request.ContentType = "application/x-rdp";
            request.Accept = "application/x-rdp";

            try
            {
                // FromAsync wraps the Begin/End response pair in a task so it can be awaited.
                using (WebResponse webResponse = await Task<WebResponse>.Factory.FromAsync(request.BeginGetResponse, request.EndGetResponse, null))
                {
                    using (Stream responseStream = webResponse.GetResponseStream())
                    {
                        rdpFileContent = await ReadStreamToEndAsync(responseStream);
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // Any error from the request or the read is caught, so the method returns null instead
            // of throwing.
            return rdpFileContent;
        }

        private async Task<byte[]> ReadStreamToEndAsync(Stream stream)
        {
            MemoryStream streamBuffer = new MemoryStream();
            // One 4096-byte buffer is reused by every read; each chunk is copied into streamBuffer
            // before the next read overwrites it.
            var buffer = new byte[4096];
            Action<IAsyncResult> endRead = null;
            // Each completed read writes its bytes and then waits for the next read. A read
            // returning 0 ends the chain.
            endRead = ar =>
            {
                var count = stream.EndRead(ar);
                if (count <= 0)
                    return;

                streamBuffer.Write(buffer, 0, count);

                endRead(stream.BeginRead(buffer, 0, buffer.Length, null, null));
            };

            // The first read is awaited here, and it completes only once endRead has read the
            // stream to its end.
            await Task.Factory.FromAsync(
                stream.BeginRead,
                endRead, buffer, 0, buffer.Length, null);

            // ToArray copies all collected bytes; an empty stream gives an empty array.
            return streamBuffer.ToArray();
        }

        public SpfVmOperationResponse VirtualMachineOp(Guid stampId, Guid subscriptionId, Guid vmId, string operation, string tenantUserName)
        {
            // Operation names match ignoring case. "reset" and "rebootGuest" both restart,
            // "suspend" and "standbyGuest" both pause, "off" stops while "shutdownGuest" shuts
            // down, and any other name throws SelbeLixOpError.
            if (operation.Equals("on", StringComparison.OrdinalIgnoreCase))
            {
                return StartVm(stampId, subscriptionId, vmId, tenantUserName);
            }

            if (operation.Equals("off", StringComparison.OrdinalIgnoreCase))
            {
                return StopVm(stampId, subscriptionId, vmId, tenantUserName);
            }

            if (operation.Equals("suspend", StringComparison.OrdinalIgnoreCase))
            {
                return PauseVm(stampId, subscriptionId, vmId, tenantUserName);
            }

            if (operation.Equals("reset", StringComparison.OrdinalIgnoreCase))
            {
                return RestartVm(stampId, subscriptionId, vmId, tenantUserName);
            }

            if (operation.Equals("resume", StringComparison.OrdinalIgnoreCase))
            {
                return ResumeVm(stampId, subscriptionId, vmId, tenantUserName);
            }

            if (operation.Equals("rebootGuest", StringComparison.OrdinalIgnoreCase))
            {
                return RestartVm(stampId, subscriptionId, vmId, tenantUserName);
            }
            if (operation.Equals("shutdownGuest", StringComparison.OrdinalIgnoreCase))
            {
                return ShutdownVm(stampId, subscriptionId, vmId, tenantUserName);
            }
            if (operation.Equals("standbyGuest", StringComparison.OrdinalIgnoreCase))
            {
                return PauseVm(stampId, subscriptionId, vmId, tenantUserName);
            }

            throw new SelbeLixOpError("Invaild/Unknown power operation : " + operation);
        }

        private SpfVmOperationResponse ExecuteVmOperation(Guid stampId, Guid subscriptionId, Guid virtualMachineId, Action<VMM, VirtualMachine> action, string message, string operation, string userName = null)
        {
            // Each VM action runs in a new tenant context that sends userName as the principal.
            var vmm = GetVmm(subscriptionId, userName);

            // Single throws unless exactly one VM has this id on the stamp.
            var vm = vmm.VirtualMachines.Where(v => v.StampId == stampId && v.ID == virtualMachineId).Single();

            if (vm == null)
            {
                throw new Exception(String.Format("VM Not Found. VM Id: {0}, Subscription: {1}", virtualMachineId, subscriptionId));
            }

            // The action changes and marks the VM, or marks it deleted; nothing is sent until the
            // save below.
            action(vmm, vm);

            var response = vmm.SaveChanges();

            // Guid.Parse throws if the request-id header is missing or not a GUID.
            var jobId = Guid.Parse(GetJobId(response.First()));

            return new SpfVmOperationResponse()
            {
                JobId = jobId,
                SubscriptionId = subscriptionId,
                VirtualMachineId = virtualMachineId
            };
        }

        public async Task<bool> WaitForJobToComplete(Guid stampId, Guid subscriptionId, Guid jobId, TimeSpan timeout)
        {
            var job = await GetJobWithWaitToComplete(stampId, subscriptionId, jobId, timeout);
            // Returns true for Completed; Failed throws with the job's problem and recommended
            // action, or empty text when ErrorInfo is null; any other status, including one left
            // by a timeout, gives false. Status is compared ignoring case.
            if (job != null && String.Equals(job.Status, "Failed", StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception(String.Format("Job '{0}' Failed. Problem: {1}. Recommended Action: {2}",
                                        jobId,
                                        job.ErrorInfo != null ? job.ErrorInfo.Problem : "",
                                        job.ErrorInfo != null ? job.ErrorInfo.RecommendedAction : ""));
            }
            return (job != null && String.Equals(job.Status, "Completed", StringComparison.OrdinalIgnoreCase));
        }

        public async Task<Job> GetJobWithWaitToComplete(Guid stampId, Guid subscriptionId, Guid jobId, TimeSpan timeout)
        {
            // Jobs are read through the shared context, whatever tenant calls came before.
            var vmm = GetVmm();
            Job job = null;
            // Wait until it gets completed
            var start = DateTime.Now;
            // Waits 10 seconds before each poll, including the first, and stops when IsCompleted
            // is true or the elapsed time exceeds the timeout. With a 25-second timeout it polls
            // near 10, 20 and 30 seconds: 10 and 20 are within the limit, 30 is not. A zero
            // timeout still polls once.
            do
            {
                // Delay by 10 seconds
                await Task.Delay(TimeSpan.FromSeconds(10));

                // Single throws if the job is not found on the stamp.
                job = vmm.Jobs.Where(j => j.ID == jobId && j.StampId == stampId).Single();

            } while (!(job.IsCompleted ?? false) && (DateTime.Now - start) <= timeout);
            // Returns the last job read, complete or not; callers check its status.
            return job;
        }

        private static string GetJobId(OperationResponse response)
        {
            // Reads the request-id response header; if the header dictionary lacks the key, its
            // indexer throws.
            return response.Headers["x-ms-request-id"];
        }

        public void AssignStampToTenant(Guid subscriptionId, Guid stampId)
        {
            var admin = GetAdmin();
            var tenant = admin.Tenants.Where(t => t.ID == subscriptionId).ToList().First();
            var stamp = admin.Stamps.Where(s => s.ID == stampId).ToList().First();

            // First throws above if the tenant or stamp is missing; AddLink adds the stamp to the
            // tenant's Stamps link, saved at once.
            admin.AddLink(tenant, "Stamps", stamp);
            admin.SaveChanges();
        }

        public void CreateTenant(Guid subscriptionId, string userName)
        {
            var admin = GetAdmin();
            // The tenant's ID and SubscriptionID are both set to subscriptionId, and its name to
            // userName; the save is sent at once.
            admin.AddToTenants(
                new CAAdmin.Tenant()
                {
                    ID = subscriptionId,
                    Name = userName,
                    SubscriptionID = subscriptionId
                });
            admin.SaveChanges();
        }

        public CAAdmin.Tenant GetTenant(string name)
        {
            // SingleOrDefault gives null when no tenant has the name and throws when several do.
            return
                GetAdmin().Tenants.Where(t => t.Name == name).ToList().SingleOrDefault();
        }

        public void DeleteTenant(string name)
        {
            var admin = GetAdmin();
            var tenant =
                admin.Tenants.Where(t => t.Name == name).ToList().SingleOrDefault();
            // Does nothing when no tenant has the name; SingleOrDefault above throws when several
            // do.
            if (tenant != null)
            {
                admin.DeleteObject(tenant);
                admin.SaveChanges();
            }
        }

        public void IsVmmStampAndCloudExists(Guid stampId, Guid cloudId)
        {
            try
            {
                // Returns nothing; existence is signalled only by throwing. All stamps are fetched
                // and matched in memory, and clouds are filtered by stamp on the server and
                // matched by id in memory.
                var stamp = GetAdmin().Stamps.ToList().FirstOrDefault(s => s.ID == stampId);
                if (stamp == null)
                {
                    throw new SelbeLixOpError("VmmStamp not found");
                }

                var cloud = GetVmm().Clouds.Where(c => c.StampId == stampId).ToList().FirstOrDefault(c => c.ID == cloudId);
                if (cloud == null)
                {
                    throw new SelbeLixOpError("VmmCloud not found");
                }
            }
            catch (Exception ex)
            {
                // The not-found errors thrown above are caught here too, logged, and rethrown as a
                // new SelbeLixOpError with the same message; a 401 from the service becomes the
                // invalid-credentials text.
                string excString = ex.Message;
                if ((ex.InnerException != null) && (ex.InnerException is DataServiceClientException))
                {
                    if ((ex.InnerException as DataServiceClientException).StatusCode == 401)
                    {
                        excString = "Unable to access server. Invalid credentials.";
                    }
                }

                EventLogLogger.LogError(excString);
                throw new SelbeLixOpError(excString);
            }
        }
    }

}
