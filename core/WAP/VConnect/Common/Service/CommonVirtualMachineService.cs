/*
 * Builds the option sets a client needs for creating or deploying resource templates and
 * deployment requests for one subscription, lists a tenant's VMs filtered by read permission,
 * cancels pending work for force-deleted VMs, and hands VM naming, deployment creation and
 * parameter scripts to helper classes. The option builders first check the database setting
 * through the repository factory and return null when it fails. Otherwise they open a repository
 * in a using block, read the subscription's connections and pass that list and repository through
 * private helpers that fill one options object. The only per-instance state is the factory field
 * and the admin flag held by the base class.
 */
using SelbeLix.License;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.VConnect;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Api.Service.Misc;
using SelbeLix.WAP.VConnect.Api.Tasks;
using SelbeLix.WAP.VConnect.Common.Permissions;
using SelbeLix.WAP.VConnect.Common.Service;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceTemplates;
using SelbeLix.WAP.VConnect.Platforms.Azure;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.ScriptExtensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ParamVal = SelbeLix.WAP.Common.ParamVal;



namespace SelbeLix.WAP.VConnect.Common.Service
{
    /// <summary>
    /// Each public query opens and disposes its own repository from the factory, so instances carry
    /// no data between calls; the helpers that take an IVConnectRepository argument use the
    /// caller's repository instead.
    /// </summary>
    public class CommonVirtualMachineService : AbstractService, ICommonVirtualMachinesService
    {
        /// <summary>
        /// Factory that every method here uses to open repositories, either with Create or by
        /// passing it on to helpers and mappers.
        /// </summary>
        protected readonly IVConnectRepositoryFactory _vConnectRepoFactory;
        /// <summary>
        /// Static readonly, so the value is read from Utils once, when the type is initialized.
        /// </summary>
        private static readonly bool IsLogScript = Utils.IsLogScript;
        #region Constructors

        /// <summary>
        /// The isAdmin flag goes to the base class; MapVMInfo reads it back as IsAdmin to decide
        /// whether quota usage is loaded.
        /// </summary>
        public CommonVirtualMachineService(IVConnectRepositoryFactory vConnectRepoFactory, bool isAdmin) : base(isAdmin)
        {
            _vConnectRepoFactory = vConnectRepoFactory;
        }

        #endregion

        #region ResourceTemplateCreateOptions

        /// <summary>
        /// The result carries the enabled connections, the VM template definitions mapped per
        /// connection, all operation templates, and per-connection datastore lists keyed by the
        /// connection id string.
        /// </summary>
        public ResourceTemplateCreateOptions GetResourceTemplateCreateOptions( string subscriptionId)
        {
            if (!_vConnectRepoFactory.ValidateDbSetting())
            {
                return null;
            }

            var options = new ResourceTemplateCreateOptions
            {
                SubscriptionId = subscriptionId
            };

            using (IVConnectRepository context = _vConnectRepoFactory.Create())
            {
                // Only enabled connections are kept. Cast requires each item to be a
                // SubscriptionConnectionInfo, or ToList throws InvalidCastException; ToList fixes
                // the list so every helper below sees the same connections.
                var subscriptionConnections = context.GetSubscriptionConnectionInfos(subscriptionId)
                    .Where(sci => sci.ConnectionEnabled).Cast<SubscriptionConnectionInfo>().ToList();
                options.SubscriptionConnections = subscriptionConnections;

                List<VMTemplateDef> vmTemplateDefs = getVmTemplateDefsOfSubscription(subscriptionConnections, context);
                options.VMTemplateDefs = vmTemplateDefs;
                var operationTemplates = getOperationTemplatesOfSubscription(subscriptionConnections, context);
                options.OperationTemplates = operationTemplates;
                options.ConnectionDataStores = GetConnectionDataStores(subscriptionConnections, context);
            }

            return options;
        }

        /// <summary>
        /// Each enabled connection gets one entry. The connection's DisabledDataStores custom
        /// property is read as a JSON string array; when that property is missing or empty, the
        /// comma-separated datastore string from the repository is used instead.
        /// </summary>
        private Dictionary<string, List<string>> GetConnectionDataStores(IEnumerable<ISubscriptionConnectionsData> subscriptionConnections, IVConnectRepository context)
        {
            var vmwareConnections = subscriptionConnections.Where(sc => sc.ConnectionEnabled);
            var connectionDataStores = new Dictionary<string, List<string>>();
            foreach (var conn in vmwareConnections)
            {
                var customProps = conn.GetCustomProperty("DisabledDataStores");
                var disabledDataStores = string.IsNullOrEmpty(customProps) ? new List<string>() : JsonConvert.DeserializeObject<List<string>>(customProps);
                // The fallback runs only for a null or empty property string. A present "[]" keeps
                // the empty list and skips the repository lookup.
                if (string.IsNullOrEmpty(customProps))
                {
                    var datastoresString = context.GetVCenterConnectionDatastoresString(conn.ConnectionId, conn.ConnectionType);
                    // Split does not trim, so "ds1,ds2" gives ["ds1","ds2"] while "ds1, ds2" gives
                    // ["ds1"," ds2"]; an empty or null string gives an empty list.
                    disabledDataStores = String.IsNullOrEmpty(datastoresString) ? new List<string>() : datastoresString.Split(',').ToList();

                }
                // Dictionary.Add throws ArgumentException if two connections share a ConnectionId.
                connectionDataStores.Add(conn.ConnectionId.ToString(), disabledDataStores);
            }
            return connectionDataStores;
        }

        /// <summary>
        /// Uses the factory passed in rather than the field. The network service is created in
        /// non-admin mode, and a new repository is opened for the call.
        /// </summary>
        public IResourceConfigData CreateResourceConfig(string subscriptionId, NetworkInput input,string currentUserName, IVConnectRepositoryFactory repositoryFactory)
        {
            var networksService = new NetworksService(repositoryFactory, false);
            return networksService.CreateOrGetResourceConfig(input,subscriptionId,repositoryFactory.Create());
        }


        /// <summary>
        /// For each connection in turn, the enabled definitions of that connection are narrowed by
        /// its custom property and then mapped against compute instances. The results are appended
        /// in connection order.
        /// </summary>
        private static List<VMTemplateDef> getVmTemplateDefsOfSubscription(IEnumerable<ISubscriptionConnectionsData> subscriptionConnections, IVConnectRepository context)
        {
            List<VMTemplateDef> vmTemplateDefs = new List<VMTemplateDef>();
            foreach (var connInfo in subscriptionConnections)
                {
                    //Show all VMTemplateDef that belongs to Operation we have and are enabled 
                    //Select all VMTemplateDef that are IsBase OR with Operation associated
                    var baseDefs = context.VMTemplateDefs.Where(vdata => vdata.ConnectionId == connInfo.ConnectionId && vdata.IsEnabled)
                        .ToList();

                    // See GetConnectionSupportedVmTemplateDefs for how an empty or missing
                    // property changes which definitions pass.
                    var enabledDefs = GetConnectionSupportedVmTemplateDefs(connInfo, baseDefs);

                    // The compute instance list is the Azure group whatever the connection type,
                    // and it is queried again on every iteration.
                    var vms = context.GetComputeInstances(NetworkTypesNames.Azure);
                    var connectionVms = vms.ToList();


                var vmTemplateDefofInput = VMTemplateDefsService.MapVMTemplates(enabledDefs, connectionVms);
                vmTemplateDefs.AddRange(vmTemplateDefofInput);
            }

            return vmTemplateDefs;
        }

        /// <summary>
        /// The connections and repository are passed in, but the result is every operation template
        /// the repository lists, each wrapped in an OperationsTemplateOut.
        /// </summary>
        private static List<OperationsTemplateOut> getOperationTemplatesOfSubscription(
            IEnumerable<ISubscriptionConnectionsData> subscriptionConnections, IVConnectRepository context)
        {
            var opTemplates = context.ListOperationTemplate().ToList();
            var allOpTemplatesOut = opTemplates.Select(o => new OperationsTemplateOut { OperationsTemplateData = o }).ToList();

            return allOpTemplatesOut;
        }


        /// <summary>
        /// Rules: no property returns baseDefs unchanged; a property holding an empty array returns
        /// an empty list, bases included; otherwise listed ids are matched in list order and then
        /// every IsBase definition is appended. Example: bases A(id 1, IsBase) and B(id 2);
        /// property [{2}] gives [B, A]; property [{1}] gives [A, A], because a listed base is added
        /// twice.
        /// </summary>
        private static List<VMTemplateDefData> GetConnectionSupportedVmTemplateDefs(
            ISubscriptionConnectionsData connInfo, List<VMTemplateDefData> baseDefs)
        {
            List<VMTemplateDefData> supportedVmTemplateDefs = new List<VMTemplateDefData>();
            var connCustomProps = connInfo.GetCustomProperty(CustomPropertyConstants.VirtualMachineTemplateIds);

            if (string.IsNullOrEmpty(connCustomProps))
            {
                return baseDefs;
            }
            var enabled = JsonConvert.DeserializeObject<List<VMTemplateBasicInfo>>(connCustomProps);
            if (enabled.Count < 1)
            {
                return supportedVmTemplateDefs;
            }
            foreach (var templateBasicInfo in enabled) //Add all VMTemplateDefs with Operation
            {
                // Ids listed in the property but absent from baseDefs (wrong connection or
                // disabled) are dropped without notice.
                var match = baseDefs.FirstOrDefault(vt => vt.VMTemplateId == templateBasicInfo.VMTemplateId);
                if (match != null)
                {
                    supportedVmTemplateDefs.Add(match);
                }
            }

            //Add all VMTemplateDefs that are IsBase - Avoid from the removal of last operation - It should work like this
            var bases = baseDefs.Where(vt => vt.IsBase);
            supportedVmTemplateDefs.AddRange(bases);
            return supportedVmTemplateDefs;
        }

        #endregion

        #region ResourceTemplateDeployOptions

        /// <summary>
        /// With an id, only that template is converted. Without one, global, tenant-only and
        /// subscription-linked templates are loaded in that order, and a template that appears in
        /// more than one of these sets is converted more than once.
        /// </summary>
        public ResourceTemplateDeployOptions GetResourceTemplateDeployOptions(string subscriptionId, long? resourceTemplateId = null)
        {
            if (!_vConnectRepoFactory.ValidateDbSetting())
            {
                return null;
            }

            var options = new ResourceTemplateDeployOptions
            {
                SubscriptionId = subscriptionId
            };

            using (IVConnectRepository context = _vConnectRepoFactory.Create())
            {
                //get template definitions
                var resourceTemplates = new List<ResourceTemplateData>();
                if (resourceTemplateId != null)
                {
                    var template = context.GetResourceTemplate(resourceTemplateId.Value);
                    resourceTemplates.Add(template);
                }
                else
                {
                    //load global resource templates
                    List<ResourceTemplateData> globalTemplates = context.GetGlobalResourceTemplates().ToList();
                    resourceTemplates.AddRange(globalTemplates);

                    //also load tenant-global resource templates if applicable
                    List<ResourceTemplateData> tenantOnlyTemplates = context.GetTenantOnlyResourceTemplates(subscriptionId).ToList();
                    resourceTemplates.AddRange(tenantOnlyTemplates);

                    //load all resource templates of this subscription
                    var templates = context.SubscriptionResourceTemplates.Include(t => t.ResourceTemplate)
                            .Where(srt => srt.SubscriptionId == subscriptionId).ToList();
                    // Include loads each link's ResourceTemplate in the same query, so the Select
                    // below yields populated template objects rather than unloaded references.
                    resourceTemplates.AddRange(templates.Select(t => t.ResourceTemplate));
                }

                // Built once and shared by every VConnect VM template. It draws on all of the
                // subscription's connections, with no ConnectionEnabled filter.
                var vmTemplateOptions = GetVMTemplateOptions(subscriptionId, context);
                foreach (var resourceTemplateData in resourceTemplates)
                {
                    // The initial value is replaced in every handled case; unhandled types fall to
                    // default and add nothing.
                    ResourceTemplateParamDef p = new ResourceTemplateParamDef();

                    switch (resourceTemplateData.TemplateType)
                    {
                        case ResourceTemplateType.ArmTemplate:
                            p = GetArmResourceTemplateParamDef(resourceTemplateData);
                            options.ResourceTemplates.Add(p);
                            break;
                        case ResourceTemplateType.VConnectVmTemplate:
                            p = GetOperationTemplateParamDef(vmTemplateOptions, resourceTemplateData);
                            options.ResourceTemplates.Add(p);
                            break;
                        case SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates.ResourceTemplateType.VmImages:
                            p = GetVmImageTemplateParamDef(resourceTemplateData);
                            options.ResourceTemplates.Add(p);
                            break;
                        // AzureResourceManager goes through the same ARM builder, which sets
                        // TemplateType to ArmTemplate, so these templates are reported as
                        // ArmTemplate.
                        case ResourceTemplateType.AzureResourceManager:
                            p = GetArmResourceTemplateParamDef((resourceTemplateData));
                            options.ResourceTemplates.Add(p);
                            break;
                        default:
                            break;
                    }
                }
 
            }

            return options;
        }

        /// <summary>
        /// TemplateParametersJson is deserialized directly as the full ParamDef. Description
        /// repeats the template name.
        /// </summary>
        public static ResourceTemplateParamDef  GetVmImageTemplateParamDef(ResourceTemplateData resourceTemplateData)
        {
            var paramDef = JsonConvert.DeserializeObject<ParamDef>(resourceTemplateData.TemplateParametersJson);
            var resourceTemplateParamDef = new ResourceTemplateParamDef
            {
                ResourceTemplateId = resourceTemplateData.Id,
                ResourceTemplateName = resourceTemplateData.Name,
                Description = resourceTemplateData.Name,
                TemplateType = ResourceTemplateType.VmImages,
                Params = paramDef,
            };
            return resourceTemplateParamDef;
        }

        /// <summary>
        /// The merged ARM parameters are placed in a single section and category, both titled with
        /// the Parameters grouping name.
        /// </summary>
        public static ResourceTemplateParamDef  GetArmResourceTemplateParamDef(ResourceTemplateData resourceTemplateData)
        {
            var result = new ResourceTemplateParamDef
            {
                ResourceTemplateId = resourceTemplateData.Id,
                ResourceTemplateName = resourceTemplateData.Name,
                Description = resourceTemplateData.Name,
                TemplateType = ResourceTemplateType.ArmTemplate,
                Params = new ParamDef(),
            };
            var paramsList = GetArmTemplateParameters(resourceTemplateData);
            var section = new Section() { Title = ParamDefGroupingName.Parameters };
            var category = new Category() { CategoryName = ParamDefGroupingName.Parameters };
            category.Parameters.AddRange(paramsList);
            section.Categories.Add(category);
            result.Params.Sections.Add(section);
            return result;
        }

        /// <summary>
        /// Each enabled definition becomes an option whose key is its VMTemplateId as a string and
        /// whose value is its DisplayName. Options from all connections are concatenated.
        /// </summary>
        private static List<OptionValue> GetVMTemplateOptions(string subscriptionId, IVConnectRepository context)
        {
            var subscriptionConnections = context.GetSubscriptionConnectionInfos(subscriptionId);
            var vmTemplateOptions = new List<OptionValue>();
            foreach (var connInfo in subscriptionConnections)
            {
                var enabledDefs = context.VMTemplateDefs.Where(vdata => vdata.ConnectionId == connInfo.ConnectionId && vdata.IsEnabled);
                var connOptions = enabledDefs.Select(vt => new OptionValue { Key = vt.VMTemplateId.ToString(), Value = vt.DisplayName }).ToList();
                vmTemplateOptions.AddRange(connOptions);
            }
            return vmTemplateOptions;
        }

        /// <summary>
        /// Builds one section and one category, both named Parameters, from the template's V1
        /// manifest. Parameters with IsConfigurable explicitly false are left out, and a null
        /// IsConfigurable counts as true. Allowed values become dropdown options; a parameter with
        /// no allowed values, no default and a name ending in the TemplateVmId name becomes a
        /// dropdown of every VM template option.
        /// </summary>
        private ResourceTemplateParamDef GetOperationTemplateParamDef(List<OptionValue> vmTemplateOptions, ResourceTemplateData template)
        {
            var paramDef = new ParamDef(template.Name);
            paramDef.Sections.Add(new Section() { Title = ParamDefGroupingName.Parameters });
            paramDef.Sections[0].Categories.Add(new Category() { CategoryName = ParamDefGroupingName.Parameters });
            Parameter p;

            // The parameter entries come from this manifest, and so does the result's Description;
            // the template's Name is not used for it.
            var templateJProps = CustomJsonSerializer.DeserializeJson<ResourceTemplateManifestV1>(template.ResourceTemplateJson); var templateParameters = templateJProps.Parameters;
            foreach (KeyValuePair<string, ResourceTemplateParameterDef> parameter in templateParameters)
            {
                if (parameter.Value.IsConfigurable != null && parameter.Value.IsConfigurable.Value==false)
                    continue;
                // Label is set to the parameter key.
                p = new Parameter { Name = parameter.Key, Type = parameter.Value.Type, DefaultValue = parameter.Value.DefaultValue, IsConfigurable = parameter.Value.IsConfigurable ?? true, Label = parameter.Key };
                if (parameter.Value.AllowedValues != null && parameter.Value.AllowedValues.Count > 0)
                {
                    foreach (var allowedValue in parameter.Value.AllowedValues)
                    {
                        string key = allowedValue;
                        if (parameter.Key.Contains("TargetNetwork") && allowedValue.Split('(')[0]!=null)
                        {
                            key= allowedValue.Split('(')[0].Trim();
                        }
                        p.OptionValues.Add(new OptionValue() { Key = key, Value = allowedValue });
                    }
                }
                else if (parameter.Value.DefaultValue == null && parameter.Key.EndsWith(ParamDefNames.TemplateVmId, StringComparison.InvariantCultureIgnoreCase))
                {
                    // The suffix test ignores case, so a key ending in "templatevmid" also
                    // matches; the type is switched to OptionType so the client renders a
                    // dropdown.
                    p.OptionValues.AddRange(vmTemplateOptions);//Choice type should only be used for dropdown
                    p.Type = Parameter.OptionType;
                }
                paramDef.Sections[0].Categories[0].Parameters.Add(p);
            }
            var result = new ResourceTemplateParamDef
            {
                ResourceTemplateId = template.Id,
                ResourceTemplateName = template.Name,
                Description = templateJProps.Description,
                TemplateType = ResourceTemplateType.VConnectVmTemplate,
                Params = paramDef
            };
            return result;
        }

        /// <summary>
        /// Parameters derived from the ARM template JSON are combined with the extra definitions in
        /// TemplateParametersJson through ParamDefHelper.CheckAndMergeParameters.
        /// </summary>
        public static ParametersList GetArmTemplateParameters(ResourceTemplateData template)
        {
            var paramDefs = AzureVmTemplateParamDefHelper.GetParametersList(Platforms.Azure.Template.LoadFromJson(template.ResourceTemplateJson));
            var additionParams = ParamDefHelper.GetParametersList(template.TemplateParametersJson);
            var result = ParamDefHelper.CheckAndMergeParameters(paramDefs, additionParams);
            return result;
        }


        #endregion
        
        #region Utils

        
        #region Force delete action

        /// <summary>
        /// All work is done by VmForceDeleter; this keeps the service's static entry point.
        /// </summary>
        public static void ForceDeleteVm(string subscriptionId, DeleteVMConfigInput input,
                IVConnectRepository context, string userName)
        {
            VmForceDeleter.ForceDeleteVM(subscriptionId, input, context, userName);
        }

        /// <summary>
        /// Works in two phases: non-terminal deployments of the VM are marked CanceledByUser and
        /// saved, then each one's non-terminal operations are marked the same way and saved per
        /// deployment. Any exception is logged and swallowed, so changes saved before the failure
        /// stay.
        /// </summary>
        public static void CancelDeployments(IVConnectRepository context, VMConfigData data)
        {
            try
            {
                EventLogLogger.LogInfo("Deleting all pending deployments for VM {0}(Id = {1})", data.VMName, data.Id);

                // Deployments are matched by ResourceId equal to the VM's Id as a string.
                // Succeeded, Failed, Completed and already-canceled deployments are left as they
                // are.
                var deployments = context.Deployments.Where(dep => dep.ResourceId == (data.Id.ToString())
                                && dep.Status != DeploymentStatus.Succeeded
                                && dep.Status != DeploymentStatus.Failed
                                && dep.Status != DeploymentStatus.Completed
                                 && dep.Status != DeploymentStatus.CanceledByUser
                                );

                // Ids are collected while iterating so the operation queries can run after the
                // deployment changes are saved.
                List<long> deploymentIds = new List<long>();
                foreach (DeploymentData dep in deployments)
                {
                    dep.Status = DeploymentStatus.CanceledByUser;
                    deploymentIds.Add(dep.DeploymentId);
                }
                // Deployment cancellations are committed before any operation is touched; if a
                // later step fails, the deployments stay canceled.
                context.SaveChanges();

                foreach (long depId in deploymentIds)
                {
                    // Completed, Error and already-canceled operations are left unchanged.
                    var operations = context.Operations.Where(op => op.DeploymentId == depId
                                                   && op.ExecutionStatus != OperationExecutionStatus.Completed
                                                   && op.ExecutionStatus != OperationExecutionStatus.Error
                                                   && op.ExecutionStatus != OperationExecutionStatus.CanceledByTimeout
                                                   && op.ExecutionStatus != OperationExecutionStatus.CanceledByUser);

                    foreach (OperationData op in operations)
                    {
                        op.ExecutionStatus = OperationExecutionStatus.CanceledByUser;
                        op.LastOperationMessage = $"Canceled by force delete";
                        // The timestamp is UTC, matching the time used when scheduling the sync
                        // below.
                        op.LastOperationTime = DateTime.UtcNow;
                    }
                    context.SaveChanges();
                }
            }
            catch (Exception e)
            {
                EventLogLogger.LogError("Cancelling deployments of VM {0}(Id = {1}) failed with error {2}",
                            data.VMName, data.Id, e.ToString());
            }
        }
        #endregion

        #region VM and VM pool Queries


        /// <summary>
        /// Uses fixed relative bases for screenshot and image paths.
        /// </summary>
        public List<VMInfoOut> GetVirtualMachinesTenant(string subscriptionId, ConnectedUserInfo connectedUser)
        {

           return GetVirtualMachinesTenant(subscriptionId, "virtualMachines/Screenshots/", "virtualMachines/Images/", connectedUser);

        }

        /// <summary>
        /// VMs of the subscription are loaded in sorted order, reduced to those the connected user
        /// may read, and mapped to output. When auto-sync is on, the subscription is queued for
        /// asset sync as well.
        /// </summary>
        public List<VMInfoOut> GetVirtualMachinesTenant(string subscriptionId, string screenshotBase, string imageBase,ConnectedUserInfo connectedUser)
        {
            List<VMInfoOut> res;
            using (IVConnectRepository context = _vConnectRepoFactory.Create())
            {
                var connectedUserPermittedEntities = PermissionManager.GetPermittedEntities(context, connectedUser);

                IQueryable<VMConfigSubscription> vmConfigSubscriptions = context.GetAllVMConfigsWithSubscription(subscriptionId);
                // ThenBy on Id orders VMs with equal names, so the output order stays the same
                // between calls.
                IOrderedQueryable<VMConfigSubscription> sorted = vmConfigSubscriptions.OrderBy(v => v.VMConfig.VMName)
                    .ThenBy(v => v.VMConfig.Id);

                // The query runs here; the permission filter and mapper work on the materialized
                // list.
                List<VMConfigSubscription> vmConfigData = sorted.ToList();

                var filteredVmConfigData = VMsWithPermissions.GetVMsWithReadAccess(_vConnectRepoFactory, subscriptionId, vmConfigData, connectedUser, connectedUserPermittedEntities);


                res = MapVMInfo(filteredVmConfigData, subscriptionId,screenshotBase, imageBase, context, connectedUser);

                // The sync entry is added after mapping, inside the repository scope, stamped with
                // the current UTC time.
                if (context.IsAutoSyncSubscriptionAssets())
                {
                    VMSyncScheduledTask.AddSubscriptionToSyncList(DateTime.UtcNow, subscriptionId);
                }
            }
            return res;
        }

        /// <summary>
        /// Every returned item gets the same SubscriptionQuotaUsage instance. For admins it is an
        /// empty new object; otherwise it is the repository's usage for the subscription.
        /// </summary>
        protected List<VMInfoOut> MapVMInfo(List<VMConfigSubscription> vms, string subscriptionId, 
            string screenshotBase, string imageBase, IVConnectRepository context, ConnectedUserInfo connectedUser = null)
        {

            var mapper = new VirtualMachineInfoMapper();
            var vmInfo =  mapper.GetVMInfo(_vConnectRepoFactory,vms,context, screenshotBase, imageBase, connectedUser);
            var subscriptionQuotaUsage = new SubscriptionQuotaUsage();
            if (!IsAdmin)
            {
                subscriptionQuotaUsage = context.GetSubscriptionQuotaUsage(subscriptionId);
            }
            vmInfo.ForEach((t) => {
                t.SubscriptionQuotaUsage = subscriptionQuotaUsage;
            });
            return vmInfo;
        }

        #endregion

        #region DRConfig

        /// <summary>
        /// Fills the same connection, template and datastore data as the create options, plus
        /// compute instances grouped by network type. Custom parameters are set only when the
        /// request-management licence feature and the workflows setting are both on.
        /// </summary>
        public DeploymentRequestCreateOptions GetDeploymentRequestCreateOptions(string subscriptionId)
        {
            if (!_vConnectRepoFactory.ValidateDbSetting())
            {
                return null;
            }

            var options = new DeploymentRequestCreateOptions
            {
                SubscriptionId = subscriptionId
            };

            using (IVConnectRepository context = _vConnectRepoFactory.Create())
            {
                var subscriptionConnections = context.GetSubscriptionConnectionInfos(subscriptionId)
                    .Where(sci => sci.ConnectionEnabled).Cast<SubscriptionConnectionInfo>().ToList();
                options.SubscriptionConnections = subscriptionConnections;

                List<VMTemplateDef> vmTemplateDefs = getVmTemplateDefsOfSubscription(subscriptionConnections, context);
                options.VMTemplateDefs = vmTemplateDefs;

                Dictionary<string, List<ComputeInstanceOut>> cis = GetComputeInstances(subscriptionConnections, context);
                options.ComputeInstances = cis;

                options.ConnectionDataStores = GetConnectionDataStores(subscriptionConnections, context);

                if (VConnectLicenseManager.IsFeatureEnabled(LicenseFeatures.Vc_RequestManagement)
                    && context.IsRequestManagementWorkflowsEnabled())
                {
                    options.CustomParameters = GetDeploymentRequestDefaultCustomParameters(context);
                }

                context.IsAllowDocumentUploadInDeploymentRequest();
            }

            return options;
        }

        /// <summary>
        /// Returns null, not an empty list, when no default JSON is stored, so callers must handle
        /// null. Otherwise the values are copied in the order they were deserialized.
        /// </summary>
        public static List<ParamVal> GetDeploymentRequestDefaultCustomParameters(IVConnectRepository context)
        {
            var customParamList = new List<ParamVal>();
            var customParamsJson = context.GetDeploymentRequestDefaultCustomParams();
            if (string.IsNullOrEmpty(customParamsJson))
                return null;

            var parameters = JsonConvert.DeserializeObject<ParameterValues>(customParamsJson);

            foreach (ParamVal paramVal in parameters.Values)
            {
                customParamList.Add(paramVal);
            }

            return customParamList;
        }

        /// <summary>
        /// Connection types are mapped to network type names, keeping each name once; an unmapped
        /// or null type contributes a null entry. Matching compute instances are loaded in one
        /// query, then split per network type in memory.
        /// </summary>
        private Dictionary<string, List<ComputeInstanceOut>> GetComputeInstances(IEnumerable<ISubscriptionConnectionsData> subscriptionConnections, IVConnectRepository context)
        {
            var connTypes = subscriptionConnections.Select(cc => cc.ConnectionType).Distinct();
            var networkTypes = new List<string>();
            Dictionary<string, List<ComputeInstanceOut>> networkComputeInstancesMap = new Dictionary<string, List<ComputeInstanceOut>>();

            foreach (var connType in connTypes)
            {
                string networkType = GetVConnectConnectionType(connType);

                if (!networkTypes.Contains(networkType))
                    networkTypes.Add(networkType);
            }
            var r = context.GetComputeInstance(1, 256, null)?.Id; 

            // SnapIn category, user-defined instances and the instance with the default compute
            // name are excluded.
            var computeInstances = context.ComputeInstances.Where(net =>
                networkTypes.Contains(net.ComputeInstanceGroup) && net.Category != VirtualMachineConfigurationType.SnapIn && !net.IsUserDefined && net.Name != SelbeLix.WAP.VConnect.Common.DefaultNames.Compute).ToList();

            foreach (var netType in networkTypes)
            {
                // This filter runs on the loaded list, so a null network type matches instances
                // whose group is null.
                var connCIs = computeInstances.Where(ci => ci.ComputeInstanceGroup == netType).ToList().Select(ci => new ComputeInstanceOut(ci)).ToList();
                // A null network type is stored under the default group name. Because networkTypes
                // holds distinct names, Add does not see the same key twice from this loop.
                string connectionTypeString =  netType ?? VirtualMachineGroup.Default.ToString();
                networkComputeInstancesMap.Add(connectionTypeString, connCIs);
            }

            return networkComputeInstancesMap;
        }

        /// <summary>
        /// Only Azure, OpenStack, Aws and SpfVmCloud have a network type name; a null or any other
        /// value returns null.
        /// </summary>
        private string GetVConnectConnectionType(ConnectionTypeEnum? connType)
        {

            if (!connType.HasValue) return null;

            switch (connType.Value)
            {

                case ConnectionTypeEnum.Azure:
                    return NetworkTypesNames.Azure;
                case ConnectionTypeEnum.OpenStack:
                    return NetworkTypesNames.Heat;
                case ConnectionTypeEnum.Aws:
                    return NetworkTypesNames.Aws;
                case ConnectionTypeEnum.SpfVmCloud:
                    return NetworkTypesNames.Ovs;
                default:
                    return null;

            }
        }

        #endregion
        #region ScriptExecutionHelpers

        /// <summary>
        /// Each call creates a fresh VmNameScriptsHelper bound to this service's factory and uses
        /// the caller's repository.
        /// </summary>
        public VMNameValidationOut PreValidateVMName(ValidateVMNameInput input,
             IVConnectRepository context)
        {
            var scriptsHelper = new VmNameScriptsHelper(_vConnectRepoFactory);
            return scriptsHelper.PreValidateVMName(input, context);
        }


        /// <summary>
        /// The name returned comes from the helper's naming logic for this subscription and input.
        /// </summary>
        public string FinalizeAndGetVMName(string subscriptionId, CreateVMConfigInput input, IVConnectRepository context)
        {
            var scriptsHelper = new VmNameScriptsHelper(_vConnectRepoFactory);
            return scriptsHelper.FinalizeAndGetVMName(subscriptionId, input, context);
        }

        /// <summary>
        /// The deployment creator receives the factory and opens its own repositories as it needs
        /// them.
        /// </summary>
        public ICollection<IDeploymentData> CreateVmDeployments(CreateVmDeploymentsParams createVmDeploymentsParams)
        {
            return new VmDeploymentsCreator().CreateVmDeployments(_vConnectRepoFactory, createVmDeploymentsParams);
        }


        /// <summary>
        /// Same pattern as VM deployments, using the network deployment creator.
        /// </summary>
        public ICollection<IDeploymentData> CreateNetworkDeployments(CreateNetworkDeploymentParams createVmDeploymentsParams)
        {
            return new NetworkDeploymentsCreator().CreateNetworkDeployments(_vConnectRepoFactory, createVmDeploymentsParams);
        }

        /// <summary>
        /// The script helper is stateless here and is created per call; the factory and the
        /// caller's repository are both passed through.
        /// </summary>
        public ParameterRemoteSourceOut InvokeParameterDataSourceScript(ParameterScriptInput input, string subscriptionId, string userName, IVConnectRepository context)
        {
            var scriptsHelper = new ParameterScriptsHelper();
            return scriptsHelper.InvokeParameterDataSourceScript(_vConnectRepoFactory, input, subscriptionId, userName, context);
        }

        /// <summary>
        /// Mirrors the data-source call but runs the parameter's validation script.
        /// </summary>
        public ParameterValidationOut InvokeParameterValidationScript(ParameterScriptInput input, string subscriptionId, string userName, IVConnectRepository context)
        {
            var scriptsHelper = new ParameterScriptsHelper();
            return scriptsHelper.InvokeParameterValidationScript(_vConnectRepoFactory, input,subscriptionId,userName, context);
        }
        #endregion
    }

    #endregion
}
