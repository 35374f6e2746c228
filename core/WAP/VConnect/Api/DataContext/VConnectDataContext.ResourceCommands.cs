/*
 * Provides the persistence side of the custom resource commands and VM template definitions on
 * this Entity Framework context, plus a few VM config helpers. Add and update of a custom command
 * share one path: the parameter definition gets its name and label from the command's display
 * name, input parameter values are merged in, and the result is serialized to indented JSON,
 * encrypted and stored with IsEncrypted set. Workflow and operation template ids are kept as
 * string custom properties on the entity. Every write method except the Expand Disk repair saves
 * at once. Lookups return either materialized lists or deferred IQueryable queries that run when
 * enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.Linq.Expressions;
using System.Web;

using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.Operations.Persistence.Sql;
using VC = SelbeLix.WAP.VConnect.Common;
using DataContracts = SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.Common;
using System.ComponentModel.DataAnnotations.Schema;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;

namespace SelbeLix.WAP.VConnect.Api.DataContext
{
    public partial class VConnectDataContext
    {
        #region Convino Providers
        public IQueryable<IVMConfigData> GetVMConfigsInCreatingStatus(ConnectionTypeEnum connectionType)
        {
            // Deferred query: a config counts as being created only when it is Configuring, has a
            // create in progress and matches the connection type.
            return VMConfigDatas.Where(v => v.CurrentState == ResourceConfigState.Configuring && v.OperationStatus == ResourceConfigOperationStatus.CreateInProgress && v.ConnectionType == connectionType);
        }

        public void DeleteVMConfigById(int id)
        {
            // Looks the config up by Id, removes it and saves in the same call.
            VMConfigData vmConfig = VMConfigDatas.FirstOrDefault(config => config.Id == id);
            VMConfigDatas.Remove(vmConfig);
            SaveChanges();
        }

        private OperationLogInfo GetOperationLogInfo(OperationLogData data)
        {
            return new OperationLogInfo(data);
        }

        #endregion

        #region Resource Commands
        public DbSet<ResourceCommandData> ResourceCommands { get; set; }

        public int GetEnabledCommandsCount(ConnectionTypeEnum connectionType)
        {
            // Runs as a single count query; disabled commands of the connection type are not
            // counted.
            return ResourceCommands.Count(c => (c.ConnectionType == connectionType) && !c.IsDisabled);
        }

        public IResourceCommandData GetResourceCommand(Int32 commmandId)
        {
            // Single throws when no command or more than one command has this id.
            return ResourceCommands.Single(c => c.CommandId == commmandId);
        }

        public ResourceCommandData GetResourceCommand(String commandName, Int32 connectionId, ConnectionTypeEnum connectionType)
        {
            // Returns null when nothing matches; AddCustomCommand relies on this as its
            // duplicate-name check within one connection and type.
            return ResourceCommands.FirstOrDefault(c => c.DisplayName == commandName && c.ConnectionId == connectionId && c.ConnectionType == connectionType);
        }

        public IEnumerable<IResourceCommandData> GetCustomCommandsForConnection(Int32 connectionId)
        {
            // Disabled commands are included, and ToList runs the query now so the caller gets a
            // fixed list.
            return ResourceCommands.Where(c => c.ConnectionId == connectionId).ToList();
        }

        public String GetVMCustomCommandParameters(Int32 commandId)
        {
            ResourceCommandData command = ResourceCommands.FirstOrDefault(c => c.CommandId == commandId);
            if (command == null)
            {
                throw new SelbeLixOpError("No such command exists. Please close and open your browser, then try again.");
            }
            // The JSON is returned as stored, with no decryption, whatever IsEncrypted holds.
            return command.ParamDefJson;
        }

        public void UpdateCustomCommand(ResourceCommandInput command)
        {
            ResourceCommandData cmd = ResourceCommands.FirstOrDefault(c => c.CommandId == command.CommandId);
            if (cmd == null)
            {
                throw new Exception("Custom Command doesn't exist");
            }

            // Two modes: a param-def-only update rewrites just the stored definition, while a full
            // update replaces the metadata and leaves ParamDefJson as it was.
            if (command.IsUpdateParamDefOnly)
            {
                if (command.ParamDef == null)
                {
                    command.ParamDef = new ParamDef();
                }
                // Name and label come from the input's DisplayName, not from the stored command's
                // name.
                command.ParamDef.Name = command.DisplayName;
                command.ParamDef.Label = command.DisplayName;
                cmd.ParamDefJson = GetEncryptedParamDefJson(command);
                cmd.IsEncrypted = true;
            }
            else
            {
                cmd.DisplayName = command.DisplayName;
                cmd.ScriptPath = command.ScriptPath;
                cmd.Type = command.Type;
                cmd.Scope = command.Scope;
                cmd.IsApprovalRequired = command.IsApprovalRequired;
                cmd.IsAutoDeployOnApproval = command.IsAutoDeployOnApproval;
                cmd.ResourceType = command.ResourceType;
                cmd.ResourceStatus = command.ResourceStatus;
                cmd.IsDisabled = command.IsDisabled;
                cmd.Description = command.Description;
                // The ids are stored through ToString, so they are kept as text.
                cmd.SetCustomProperty("WorkFlowDefinitionId", command.WorkFlowDefinitionId.ToString(), false, null);
                cmd.SetCustomProperty("OperationTemplateId", command.OperationTemplateId.ToString(), false, null);
            }
            SaveChanges();
        }

        public ResourceCommandData AddCustomCommand(ResourceCommandInput command)
        {
            // Names only clash within the same connection id and connection type, so one name can
            // be reused on another connection.
            ResourceCommandData cmd = GetResourceCommand(command.DisplayName, command.ConnectionId, command.ConnectionType);
            if (cmd != null)
            {
                throw new SelbeLixOpError(string.Format("Custom Command '{0}' with the same name already exists. Please try again with different name.",
                    command.DisplayName));
            }

            // A missing definition is replaced by an empty one so the name and label can be set
            // before it is encrypted.
            if (command.ParamDef == null)
            {
                command.ParamDef = new ParamDef();
            }
            command.ParamDef.Name = command.DisplayName;
            command.ParamDef.Label = command.DisplayName;
            var paramDef = GetEncryptedParamDefJson(command);

            // The constructor fills the entity from the input; the encrypted JSON computed above
            // then takes the place of whatever definition it set.
            cmd = new ResourceCommandData(command);
            cmd.ParamDefJson = paramDef;
            cmd.IsEncrypted = true;
            cmd.SetCustomProperty("WorkFlowDefinitionId", command.WorkFlowDefinitionId.ToString(), false, null);
            cmd.SetCustomProperty("OperationTemplateId", command.OperationTemplateId.ToString(), false, null);
            ResourceCommands.Add(cmd);
            this.SaveChanges();

            return cmd;
        }

        /// <summary>
        /// Parameter values are merged into the definition only when ParametersIn has at least one
        /// entry; otherwise the definition is serialized as given.
        /// </summary>
        private static string GetEncryptedParamDefJson(ResourceCommandInput command)
        {
            ParamDef paramDef = command.ParamDef;
            if (command.ParametersIn != null && command.ParametersIn.Count > 0)
            {
                paramDef = ParamDefHelper.CheckAndMergeValuesWithParamDef(command.ParamDef, command.ParametersIn, null);
            }
            return ParamDefHelper.EncryptParamDef(Newtonsoft.Json.JsonConvert.SerializeObject(paramDef, Newtonsoft.Json.Formatting.Indented));
        }

        public void DeleteCustomCommand(List<int> commandIds)
        {
            // The Contains filter stays a deferred query until RemoveRange; an empty id list
            // removes nothing, but SaveChanges still runs.
            IQueryable<ResourceCommandData> customCommandsToDelete = ResourceCommands.Where(c => commandIds.Contains(c.CommandId));
            ResourceCommands.RemoveRange(customCommandsToDelete);
            SaveChanges();
        }

        public void FixExpandDiskSizeParamOptionsForDbVersion77()
        {
            // The repair runs only while the configured database version is 87 or lower; on later
            // versions this method does nothing.
            if (GetCurrentConfiguredDBVersion() <= 87)
            {
                // Only vCenter commands whose display name is exactly Expand Disk are visited.
                foreach (var command in ResourceCommands.Where(rc => rc.ConnectionType == ConnectionTypeEnum.VCenter && rc.DisplayName == "Expand Disk"))
                {
                    try
                    {
                        // The stored JSON is decoded using the command's own IsEncrypted flag, so
                        // plain and encrypted definitions are both read.
                        ParamDef actualParamdef = ParamDefHelper.GetParamDef(command.ParamDefJson, command.IsEncrypted);
                        var diskSizeParam = actualParamdef.GetParam(VConnectConstants.VMDiskOperation.DiskSize);
                        // Commands with no disk size parameter, or whose disk size parameter
                        // already has no option values, are skipped unchanged.
                        if (diskSizeParam == null || diskSizeParam?.OptionValues.Count == 0)
                        {
                            continue;
                        }

                        // The disk size option list is swapped for an empty list; every other part
                        // of the definition is reserialized as read.
                        diskSizeParam.OptionValues = new List<OptionValue>();

                        string newParamDefJsonResult = Newtonsoft.Json.JsonConvert.SerializeObject(actualParamdef, Newtonsoft.Json.Formatting.Indented);
                        // The rewritten definition is always stored encrypted, and IsEncrypted
                        // is set to match. Nothing in this method saves the change; it reaches the
                        // database only when SaveChanges is later called on this context.
                        command.ParamDefJson = ParamDefHelper.EncryptParamDef(newParamDefJsonResult);
                        command.IsEncrypted = true;
                    }
                    catch (Exception ex)
                    {
                        // A failure on one command is logged with its CommandId and the loop goes
                        // on with the next command.
                        EventLogLogger.LogError(string.Format("Not able to update VCenter Expand DiskSize parameter for CommandId: {0}. {1}", command.CommandId, ex.Message));
                    }
                }
            }
        }


        #endregion

        #region Openstack

        public DbSet<VMTemplateDefData> VMTemplateDefs { get; set; }
        public IEnumerable<IVSphereVMTemplateDefData> GetVMTemplateDefs()
        {
            // ParamSpecs is loaded eagerly; templates with an empty type string also count as VM
            // templates, and ToList runs the query now.
            return VMTemplateDefs.Include("ParamSpecs").Where(t => (t.TemplateType == UITemplateType.VMTemplate) || (string.IsNullOrEmpty(t.TemplateTypeString))).ToList();
        }

        public IEnumerable<IVSphereVMTemplateDefData> GetUITemplateDefs()
        {
            // No filter and no ToList, so every template definition with its ParamSpecs is
            // returned as a deferred query.
            return VMTemplateDefs.Include("ParamSpecs");
        }


        public IQueryable<IVSphereVMTemplateDefData> GetVMTemplateDefs(bool isEnabled)
        {
            // Deferred query with no Include, so ParamSpecs is not loaded with the results.
            return VMTemplateDefs.Where(t => t.IsEnabled == isEnabled);
        }

        public IQueryable<IVSphereVMTemplateDefData> GetVMTemplateDefs(Int32 connectionId, bool isEnabled)
        {
            return VMTemplateDefs.Where(t => t.ConnectionId == connectionId && t.IsEnabled == isEnabled);
        }

        public IQueryable<IVSphereVMTemplateDefData> GetVMTemplateDefs(ConnectionTypeEnum connectionType, Int32 connectionId, bool isEnabled)
        {
            // ConnectionType is nullable, so its Value is compared as an int; templates with an
            // empty type string are kept alongside VM templates.
            return VMTemplateDefs.Where(t => t.ConnectionId == connectionId && (int)t.ConnectionType.Value == (int)connectionType && t.IsEnabled == isEnabled &&
                                        (t.TemplateType == UITemplateType.VMTemplate || (string.IsNullOrEmpty(t.TemplateType.ToString()))));
        }

        public IQueryable<IVSphereVMTemplateDefData> GetUITemplateDefs(ConnectionTypeEnum connectionType, Int32 connectionId, bool isEnabled)
        {
            // Same as the VM template filter above but without the template type condition, so
            // every UI template kind of the connection is returned.
            return VMTemplateDefs.Where(t => t.ConnectionId == connectionId && (int)t.ConnectionType.Value == (int)connectionType && t.IsEnabled == isEnabled);
        }
        #endregion
    }
}
