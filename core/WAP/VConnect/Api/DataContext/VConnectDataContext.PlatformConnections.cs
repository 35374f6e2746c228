/*
 * Provides lookups and changes for VM template definitions, agent health records and platform
 * connections, all on Entity Framework sets of this context. Lookups return the first match or
 * null, and query-returning methods stay deferred until enumerated. Delete methods first check for
 * rows that still depend on the target. If any exist they throw SelbeLixOpError before removing
 * anything, and otherwise they remove the row and call SaveChanges. Agent health add and update
 * methods only stage changes on the context, so nothing persists until a later SaveChanges.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using Newtonsoft.Json;

namespace SelbeLix.WAP.VConnect.Api.DataContext
{
    public partial class VConnectDataContext
    {
        #region vmtemplate

        public IEnumerable<IVSphereVMTemplateDefData> GetVMTemplateDefs(List<int> vmTemplateIds)
        {
            // ParamSpecs is eager-loaded with each definition, and Contains becomes a SQL IN list.
            // The result is a deferred query, and an empty id list matches no rows.
            return VMTemplateDefs.Include("ParamSpecs").Where(v => vmTemplateIds.Contains(v.VMTemplateId));
        }

        public IVSphereVMTemplateDefData GetVMTemplateDef(int templateId)
        {
            return VMTemplateDefs.FirstOrDefault(t => t.VMTemplateId == templateId);
        }

        public IVSphereVMTemplateDefData GetVMTemplateDef(string templateName)
        {
            return VMTemplateDefs.FirstOrDefault(t => t.Name == templateName);
        }

        public void Remove(int templateId)
        {
            // SingleOrDefault throws if more than one definition shares the id. A missing id
            // raises an op error rather than silently doing nothing.
            var template = VMTemplateDefs.SingleOrDefault(t => t.VMTemplateId == templateId);
            if (template == null)
            {
                throw new SelbeLixOpError(String.Format("VM Template with id {0} does not exist", templateId));
            }

            VMTemplateDefs.Remove(template);

            // Commits right away, along with any other changes already pending on this context.
            SaveChanges();
        }
        #endregion

        #region AgentHealths
        public DbSet<AgentHealthData> AgentHealths { get; set; }

        public IAgentHealthData GetAgentHealth(int id)
        {
            return AgentHealths.FirstOrDefault(c => c.Id == id);
        }

        public IAgentHealthData GetAgentHealth(string agentId, string machineName)
        {
            // AgentId plus MachineName is the pair that identifies one health record, and
            // AddOrUpdateAgentHealth matches on it.
            return AgentHealths.FirstOrDefault(c => c.AgentId == agentId && c.MachineName == machineName);
        }

        public IEnumerable<IAgentHealthData> GetAllAgentHealths()
        {
            return AgentHealths.ToList();
        }

        public void AddAgentHealth(IAgentHealthData ahInput)
        {
            // The input is copied into a new entity that is only staged as added, with no
            // SaveChanges here.
            var ah = new AgentHealthData(ahInput);
            AgentHealths.Add(ah);
        }

        public void AddOrUpdateAgentHealth(IAgentHealthData ah)
        {
            // If no record has the same AgentId and MachineName, a new one is staged. Otherwise
            // the incoming values are copied onto the tracked entity so change tracking marks them
            // modified. The match key fields are not copied.
            var existing = GetAgentHealth(ah.AgentId, ah.MachineName);
            if (existing == null)
            {
                AddAgentHealth(ah);
                return;
            }

            existing.IsEnabled = ah.IsEnabled;
            existing.HealthStatus = ah.HealthStatus;
            existing.Message = ah.Message;
            existing.IPAddress = ah.IPAddress;
            existing.Port = ah.Port;
            existing.Timestamp = ah.Timestamp;
            existing.LastUpdateTimestamp = ah.LastUpdateTimestamp;
        }

        public void DeleteAgentHealthsOfMachine(string machineName)
        {
            // The matches are loaded into a list before RemoveRange.
            var agentHealths = AgentHealths.Where(c => c.MachineName == machineName).ToList();
            if (agentHealths.Any())
            {
                AgentHealths.RemoveRange(agentHealths);
            }

            // SaveChanges runs even when nothing matched, so it also commits changes staged
            // earlier, such as from AddOrUpdateAgentHealth.
            SaveChanges();
        }
        #endregion

        #region Platform Connections

        public DbSet<PlatformConnectionData> PlatformConnections { get; set; }

        public IVSphereConnectionData GetVSphereConnection(int connectionId)
        {
            // No connection type filter is applied. Any matching row is wrapped as
            // VSphereConnectionInfo, and a missing id returns null.
            var connection =
                PlatformConnections.FirstOrDefault(vc => vc.ConnectionId == connectionId);

            if (connection == null)
                return null;

            return new VSphereConnectionInfo(connection);
        }

        public IConnectionData GetPlatformConnection(int connectionId)
        {
            // SingleOrDefault throws if the id appears on more than one row.
            return PlatformConnections.SingleOrDefault(c => c.ConnectionId == connectionId);
        }

        public void DeletePlatformConnection(int connectionId)
        {
            var connection =
                PlatformConnections.FirstOrDefault(c => c.ConnectionId == connectionId);

            if (connection == null)
                throw new SelbeLixOpError("Connection not found");

            // Checks run in this order and the first failing one decides the message. Nothing is
            // removed unless all of them pass.
            if (SubscriptionConnections.Any(s => s.ConnectionId == connectionId))
                throw new SelbeLixOpError("Connection has associated subscriptions, first change the connection for all the plans referring to the connection."
                                             + " Wait for the Plan change to complete sync, then try deleting the connection.");

            // VMs already in the Deleted state do not block deletion.
            if (this.VMConfigDatas.Any(vm => vm.ConnectionId == connectionId && vm.CurrentState != ResourceConfigState.Deleted))
                throw new SelbeLixOpError("Connection has associated VMs, first delete the VMs before deleting the connection.");

            if (this.VMTemplateDefs.Any(t => t.ConnectionId == connectionId))
                throw new SelbeLixOpError("Connection has associated Templates, first delete the templates before deleting the connection.");

            // IsEnabledForServiceRequests is read from the loaded connection, not from each
            // command. When it is true, any command with this connection id blocks deletion; when
            // it is false, commands never block.
            if (this.ResourceCommands.Any(rc => rc.ConnectionId == connectionId && connection.IsEnabledForServiceRequests == true))
                throw new SelbeLixOpError("Connection is enabled for Service Requests and has associated Custom Commands, first delete the commands before deleting the connection.");

            PlatformConnections.Remove(connection);

            SaveChanges();
        }

        public void DeleteBackupConnection(int connectionId)
        {
            var connection = PlatformConnections.FirstOrDefault(c => c.ConnectionId == connectionId);

            if (connection == null)
                throw new SelbeLixOpError("Connection not found");

            // Loads every VCenter or Azure subscription connection whose connection is enabled for
            // provisioning. The projection into SubscriptionConnectionInfo runs lazily while
            // IsPlanHasBackupConnection enumerates it.
            var allConnections =
                (from s in SubscriptionConnections.Include("Connection")
                                                  .Where(sc => (sc.ConnectionType == ConnectionTypeEnum.VCenter || sc.ConnectionType == ConnectionTypeEnum.Azure)
                                                               && sc.Connection.IsEnabledForProvisioning)
                                                  .ToList()
                 select
                     new SubscriptionConnectionInfo(s, s.Connection.ConnectionName,
                                                    s.Connection.IsEnabledForServiceRequests,
                                                    s.Connection.IsExclusiveToTenant(s.SubscriptionId)));

            if (IsPlanHasBackupConnection(allConnections, connectionId))
                throw new SelbeLixOpError("Connection has associated subscriptions, first change the connection for all the plans referring to the connection."
                                             + " Wait for the Plan change to complete sync, then try deleting the connection.");

            PlatformConnections.Remove(connection);

            SaveChanges();
        }

        bool IsPlanHasBackupConnection(IEnumerable<ISubscriptionConnectionsData> connections, int connectionId)
        {

            var isHasConnection = false;
            foreach (var connection in connections)
            {
                // BackupConnections holds a JSON integer array. For example, "[3,7]" with
                // connectionId 7 returns true and stops the loop at that subscription.
                var backupConnections = connection.GetCustomProperty("BackupConnections");
                if (!string.IsNullOrEmpty(backupConnections))
                {
                    // A null or empty property is skipped before this point, and a JSON null gives
                    // a null list, which the next check guards. Text that is not valid JSON makes
                    // JsonConvert throw.
                    var lstConnectionIds = JsonConvert.DeserializeObject<List<int>>(backupConnections);
                    if (lstConnectionIds != null && lstConnectionIds.Contains(connectionId))
                    {
                        isHasConnection = true;
                        break;
                    }
                }

            }
            return isHasConnection;

        }

        public IEnumerable<IConnectionData> GetPlatformConnections(Expression<Func<IConnectionData, bool>> filter = null)
        {
            // With a filter, the caller's expression runs over the whole set and the
            // IsAllowManagement restriction is not added. The cast lets an expression written
            // against IConnectionData compose on the entity set.
            if (filter != null)
                return ((IQueryable<IConnectionData>)PlatformConnections).Where(filter);

            // Without a filter, only connections with IsAllowManagement set are returned.
            var connections = PlatformConnections.Where(c => c.IsAllowManagement);

            return connections;
        }

        public int GetPlatformConnectionsCount(ConnectionTypeEnum connectionType)
        {
            // Counts every connection of the type, including those not open to management.
            return PlatformConnections.Count(c => c.ConnectionType == connectionType);
        }

        public IEnumerable<IConnectionData> GetPlatformConnections(ConnectionTypeEnum connectionType)
        {
            var connections =
                PlatformConnections.Where(c => c.ConnectionType == connectionType);

            return connections;
        }

        public PlatformConnectionData GetPlatformConnectionData(int connectionId, ConnectionTypeEnum connectionType)
        {
            // Returns null when the id exists but its type differs.
            var connection =
                PlatformConnections.FirstOrDefault(c => c.ConnectionId == connectionId && c.ConnectionType == connectionType);

            return connection;
        }

        public PlatformConnectionData GetPlatformConnectionData(int connectionId)
        {
            var connection =
                PlatformConnections.FirstOrDefault(c => c.ConnectionId == connectionId);

            return connection;
        }

        public IConnectionData AddPlatformConnection(IConnection connection, bool isValidateOpsTemplatePath = true)
        {

            // Name validation runs before any entity is built or added.
            ValidateConnectionName(connection);

            var connectionData = new PlatformConnectionData(connection);


            const string keyOperationTemplatesLookupPath = "operationtemplatesdirectory";

            // The lookup path is read from the entity built from the input, under this fixed
            // custom property key.
            var operationTemplatesLookupPath = connectionData.GetCustomProperty(keyOperationTemplatesLookupPath);


            // Passing false skips the path check, and the connection is saved whatever the path
            // holds.
            if (isValidateOpsTemplatePath)
            {
                ValidateOperationTemplatesLookupPath(connection.ConnectionType, operationTemplatesLookupPath);
            }

            PlatformConnections.Add(connectionData);

            SaveChanges();

            return connectionData;
        }

        #endregion

    }
}
