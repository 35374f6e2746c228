/*
 * Turns a backup-schedule request into Commvault objects for Hyper-V or VMware virtual machines.
 * For Hyper-V, it runs a script to find the host (and cluster) of each selected VM. It matches
 * each host to a Commvault virtual server agent and creates one subclient per agent inside a
 * backup set named from jobFullName. For VMware, it either reuses the subclient id given at
 * construction or creates one subclient on the client named by the vSphere host server. Every
 * created or reused subclient is read back and turned into an association, and CreateTask wraps
 * the associations in one schedule request, optionally starting a full backup on each. Backup sets
 * must exist before subclients are created, and associations must exist before the task. State
 * shared with the base class: input, jobFullName, jobDesc and commvaultBackupAttachedVMs.
 */
using SelbeLix.VMware.VimClient.Common;
using SelbeLix.WAP.VConnect.Api.Backups.Objects;
using SelbeLix.WAP.VConnect.Api.Backups.Results;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Service.Misc;
using SelbeLix.WAP.VConnect.Common.Backups.Objects;
using SelbeLix.WAP.VConnect.Common.Service.RestoreVM;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault;
using SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses;
using SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.XmlRequests;
using SelbeLix.WAP.VConnect.DataContracts.Commvault;
using SelbeLix.WAP.VConnect.DataContracts.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.Platforms.Commvault;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.Common.PowerShell.PsHost;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
using SelbeLix.WAP.VConnect.Api.Service.Backups.Veeam;
using SelbeLix.WAP.VConnect.Api.Service.Backups;
using SelbeLix.WAP.VConnect.Common.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using SelbeLix.WAP.VConnect.ScriptExtensions.Backups.ScriptCommands;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.Api.Service.Backups.Commvault
{
    /// <summary>
    /// Depends on CreateBackupJobBase for input, subscriptionId, jobFullName, jobDesc and the
    /// commvaultBackupAttachedVMs list that both add methods fill.
    /// </summary>
    public class CreateCommvaultBackupJob : CreateBackupJobBase
    {
        /// <summary>
        /// Holds the server name, not a URL, taken from the vSphere host server; AddVMWareBackupJob
        /// sets it and uses it as the Commvault client name for the backup set and subclient.
        /// </summary>
        string backupVmHostServerUrl;
        private readonly CommvaultConnection _commvaultConnection;
        private readonly BackupJobDetailsMapper _backupJobMapper;
        /// <summary>
        /// Used while pushing 'backup after subclient' creation
        /// </summary>
        private readonly string _subClientId;

        /// <summary>
        /// When subClientId is null or empty, AddVMWareBackupJob creates a new subclient; otherwise
        /// it schedules the existing one.
        /// </summary>
        public CreateCommvaultBackupJob(IVConnectRepositoryFactory repositoryFactory, string subscriptionId, CreateBackupScheduleIn input, string jobId, ISubscriptionData sub, CommvaultConnection commvaultConnection, string subClientId)
            : base(repositoryFactory, subscriptionId, input, jobId, sub)
        {
            _commvaultConnection = commvaultConnection;
            // Each instance gets its own mapper, which supplies the day-of-week and week-of-month
            // lookups used by CreateTask.
            _backupJobMapper = new BackupJobDetailsMapper();
            _subClientId = subClientId;
        }

        public static List<HyperVVirtualMachine> AddHyperVVMs(string subscriptionId, CreateBackupScheduleIn input, SpfVmCloudConnection spfConnection)
        {
            // Resolves the requested VM identifiers through the SPF connection into Hyper-V VM
            // objects whose Id values later feed the host script.
            var selectedVms = CommvaultHelpers.GetSelectedVMs(subscriptionId, input.VirtualMachines, spfConnection);
            return selectedVms;
        }

        public static BackupJobVMList AddVMWareVMs(IVConnectRepository context, string subscriptionId, int connectionId, ConnectionTypeEnum connectionType, List<string> virtualMachines)
        {
            // connectionId and connectionType are not passed on; the VMs are resolved from the
            // repository by subscription and requested names alone.
            var vmRuntimeData = VeeamHelpers.GetSelectedVMs(context, subscriptionId, virtualMachines);
            // Each runtime record is cast to the provider interface so BackupJobHelper can group
            // the VMs into the VMList whose VMNames become subclient content.
            var vmWareVmList = vmRuntimeData.Select(p => (Public.Contracts.Provider.IVMRuntimeData)p).ToList();
            return BackupJobHelper.GetBackupJobVMList(vmWareVmList);
        }

        public override async Task<BackupJobDetail> AddHyperVBackupJob(IVConnectRepository context)
        {
            // The same derived name is recomputed in CreateSubClientWithProperties and
            // CreateAssociation, so all three agree as long as jobFullName is unchanged.
            var backSetName = CommvaultHelpers.GetBackupSetName(jobFullName);
            var spfConnection = SpfConnectionHelper.GetSpfConnectionDetails(context, input.ConnectionId);

            var commvaultClient = new CommvaultClient(_commvaultConnection.WebConsoleUrl, _commvaultConnection.UserName, _commvaultConnection.Password);

            var vmIds = AddHyperVVMs(subscriptionId, input, spfConnection).Select(p => p.Id).ToList();
            // Blocks while a script runs against the VMM stamp; it throws if the script fails.
            var hostDetails = GetHostDetails(vmIds, spfConnection);

            // The agent list is fetched once and searched for every host below.
            var vsaClients = await commvaultClient.GetVSAClientsAsync();
            // A null Clients list is treated as a failed lookup rather than as "no agents", since
            // GetAgents would dereference it.
            if (vsaClients.Clients == null)
            {
                throw new SelbeLixOpError("Failed to retrieve the Commvault virtual server agents");
            }

            // Group the VMs by the agent that serves their host
            var agentVmsMap = new Dictionary<string, List<HyperVVirtualMachine>>();
            foreach (var hostInfo in hostDetails)
            {
                // Returns the agent registered under the host name or, failing that, under one of
                // its cluster nodes; a host with neither stops the whole job.
                var agent = GetAgents(vsaClients, hostInfo);
                if (agent == null)
                {
                    throw new SelbeLixOpError("No Commvault virtual server agent found for the Hyper-V host");
                }

                // The key is the agent's own ClientName, so two hosts served by the same agent
                // (for example two nodes of one cluster) merge into one entry even though
                // GetAgents matched them ignoring case.
                if (agentVmsMap.ContainsKey(agent.ClientName))
                {
                    agentVmsMap[agent.ClientName].AddRange(hostInfo.VmInfoList);
                }
                else
                {
                    // The host's own VmInfoList is stored, so AddRange for a later host on the
                    // same agent appends to that same list object.
                    agentVmsMap.Add(agent.ClientName, hostInfo.VmInfoList);
                }
            }

            var associationList = new List<Associations>();
            var commonProperties = GetCommonProperties(context, input.BackupConnectionId);
            var attachedVms = new List<string>();

            foreach (var agentVms in agentVmsMap)
            {
                var vmList = agentVms.Value;

                // One subclient is created per agent, each holding all VMs mapped to that agent.
                var createSubClientResponse = await this.CreateSubClientHyperV(commvaultClient, backSetName, agentVms.Key, input.VMPlatform, vmList, commonProperties);

                // The subclient is read back by its new id to get the full entity and the content
                // Commvault actually accepted.
                var backupSubclientGetResponse = await
                commvaultClient.GetSubClientAsync(createSubClientResponse.Response.Entity.SubClientId.ToString());

                if (backupSubclientGetResponse.Errors != null)
                {
                    // When Errors is non-null, only its first entry is reported.
                    var error = backupSubclientGetResponse.Errors[0];
                    throw new SelbeLixOpError("Failed to create Commvault Hyper-V subclient : " + error.ErrorMessage);
                }

                // Records the VM names Commvault lists as subclient content, which may differ from
                // what was requested.
                attachedVms.AddRange(backupSubclientGetResponse.SubClientProperties[0].Content.Children.Select(c => c.Name).ToList());

                var subClientEntity = backupSubclientGetResponse.SubClientProperties[0].SubClientEntity;

                var backupSubClient = CreateAssociation(subClientEntity, "hyperv");

                associationList.Add(backupSubClient);
            }

            // Attached VMs are added to the shared list only after every agent's subclient
            // succeeded, so an exception in the loop leaves it unchanged.
            commvaultBackupAttachedVMs.AddRange(attachedVms);

            // Creates one schedule covering all agent subclients, and may start backups
            // immediately, see CreateTask.
            var createTaskResponse = await CreateTask(commvaultClient, associationList);

            var backupJobDetail = new BackupJobDetail
            {
                BackupPlatform = input.VMPlatform,
                Name = input.Name,
                Description = jobDesc,
                TaskId = createTaskResponse.TaskId.ToString()
            };
            // TaskId is kept as text so the job record can refer to the Commvault schedule.
            return backupJobDetail;
        }

        public static List<SpfHostClusterDetails> GetHostDetails(List<string> vmIds, SpfVmCloudConnection spfConnection)
        {
            // The script runs on the VMM stamp with the stamp credentials stored on the SPF
            // connection.
            var serverInfo = new ScriptServerInfo(spfConnection.VmmStampName, spfConnection.VmmStampUserName, spfConnection.VmmStampPassword);

            var scriptTask = new ScriptExecutionTask<SpfVmsHostResult>(new GetHyperVVmsHostInfo(
                spfConnection,
                vmIds), serverInfo);

            // Waits for the queued script to finish before any result is read.
            var queueResult = scriptTask.QueueAndWaitForCompletion();

            if (!queueResult.IsSuccess)
            {
                throw new SelbeLixOpError($"Executing script to retieve Hyper-V VMs host details failed: {queueResult.Message}");
            }

            // The result is read with the same queueResult that reported success.
            var hostDetails = scriptTask.GetResult(queueResult).Details;

            // A host with no ClusterName gets null ClusterDetails, which makes GetAgents skip the
            // node fallback.
            return hostDetails.Select(p => new SpfHostClusterDetails
            {
                HostName = p.HostName,
                VmInfoList = p.VmInfoList,
                ClusterDetails = p.ClusterName != null ? new SpfClusterInfo
                {
                    ClusterName = p.ClusterName,
                    Nodes = p.Nodes
                } : null
            }).ToList();
        }

        //Get Agent detail
        public static Client GetAgents(VsaClients vsaClients, SpfHostClusterDetails hostInfo)
        {
            // Selects the Commvault agent for a host. Names are compared ignoring case, and an
            // agent named after the host itself wins over any cluster node.
            var client = vsaClients.Clients.FirstOrDefault(p => p.ClientName.Equals(hostInfo.HostName, StringComparison.OrdinalIgnoreCase));

            if (client != null) return client;

            // See if the hypervisor of any cluster nodes is registered as agent for commvault
            // as agents for hypervisor will not be available if hypervisor is not added to a cluster
            var clusterDetail = hostInfo.ClusterDetails;
            if (clusterDetail != null)
            {
                // Nodes are tried in their listed order and the first registered one is used.
                // Example: host HV01 has no agent, nodes are HV02 and HV03, and only hv03 is
                // registered, so the hv03 client is returned.
                foreach (var node in clusterDetail.Nodes)
                {
                    client = vsaClients.Clients.FirstOrDefault(p => p.ClientName.Equals(node, StringComparison.OrdinalIgnoreCase));
                    if (client != null)
                        break;
                }
            }

            // Null here means neither the host nor any node is a registered agent; the caller
            // turns that into an error.
            return client;
        }

        //Built CreateSubClient body and get SubClient details 
        public async Task<CommvaultCreateSubClientResponse> CreateSubClientVMWare(CommvaultClient commvaultClient, string backupSetName, string clientName, string platform, List<string> vmInfoList, CommonProperties commonProperties)
        {
            // Ensures the backup set exists on this client before the subclient that belongs to it
            // is created.
            CreateBackupSetIfNotExists(commvaultClient, backupSetName, clientName, platform);

            VmContent content = new VmContent();
            foreach (var item in vmInfoList)
            {
                // VMware content uses the VM name for both of the first two Child arguments, while
                // the Hyper-V variant passes the name and the VM id.
                var child = new Child(item, item, "1", "0");
                content.Child.Add(child);
            }

            var createSubClientResponse =
                await CreateSubClientWithProperties(commvaultClient, commonProperties, content, clientName);

            return createSubClientResponse;
        }
        public async Task<CommvaultCreateSubClientResponse> CreateSubClientHyperV(CommvaultClient commvaultClient, string backupSetName, string clientName, string platform, List<HyperVVirtualMachine> vmInfoList, CommonProperties commonProperties)
        {
            CreateBackupSetIfNotExists(commvaultClient, backupSetName, clientName, platform);
            VmContent content = new VmContent();

            foreach (var item in vmInfoList)
            {
                // Hyper-V content pairs each VM's name with its SPF id.
                var child = new Child(item.VMName, item.Id, "1", "0");
                content.Child.Add(child);
            }

            var createSubClientResponse = await CreateSubClientWithProperties(commvaultClient, commonProperties, content, clientName);

            return createSubClientResponse;
        }

        public void CreateBackupSetIfNotExists(CommvaultClient commvaultClient, string backupSetName, string clientName, string platform)
        {
            // The request is built before the existence check, although it is only sent when the
            // backup set is missing.
            var requestBackupSet = new AppCreateBackupset(new RequestAssociation(new RequestEntity(applicationId: "3",
                   backupsetName: backupSetName, clientName: clientName, platform: platform)));

            // The existence check runs synchronously before the creation call. The creation call is
            // waited on, so the backup set exists before the subclient is created.
            if (this.IsBackupSetAlreadyExist(commvaultClient, clientName, backupSetName)) return;
            {
                // Blocking on the async call makes this method synchronous for both subclient
                // creators.
                commvaultClient.CreateBackupsetAsync(requestBackupSet).GetAwaiter().GetResult();
            }
        }

        //Built CreateSubClient body and get SubClient details
        public async Task<CommvaultCreateSubClientResponse> CreateSubClientWithProperties(CommvaultClient commvaultClient, CommonProperties commonProperties, VmContent vmContent, string clientName)
        {
            // Builds the subclient inside the backup set derived from jobFullName, not from the
            // backupSetName passed to the callers, and names the subclient jobFullName itself.
            string backupSetName = CommvaultHelpers.GetBackupSetName(jobFullName);
            var subClientEntity = new SubClientEntity("3", backupSetName, clientName, input.VMPlatform, jobFullName);
            var createRequest = new AppCreateSubClientRequest(new SubClientProperties(commonProperties, subClientEntity, vmContent, "Disks"));

            var response = await commvaultClient.CreateSubClientAsync(createRequest);
            // A non-null ErrorCode aborts the job with Commvault's message; later steps read
            // Response.Entity.SubClientId from a successful response.
            if (response.ErrorCode != null)
            {
                throw new SelbeLixOpError("Failed while trying to add the subclient : " + response.ErrorMesage);
            }
            return response;
        }

        public CommonProperties GetCommonProperties(IVConnectRepository context, int backupConnectionId)
        {
            // Looks up the backup platform connection by id, not the VM platform connection.
            var connection = context.PlatformConnections.FirstOrDefault(p =>
                 p.ConnectionId == backupConnectionId);
            // The storage policy id stored on the Commvault connection becomes the data storage
            // policy of every subclient this job creates.
            var storageDevice = new StorageDevice(new DataBackupStoragePolicy((new CommvaultConnectionIn(connection)).StoragePolicyId));

            return new CommonProperties("VM", storageDevice);
        }

        public async override Task<BackupJobDetail> AddVMWareBackupJob(int connectionId, ConnectionTypeEnum connectionType, IVConnectRepository context)
        {
            var backSetName = CommvaultHelpers.GetBackupSetName(jobFullName);
            // The VMware connection supplies host server and user name; only its ServerName is
            // used as the Commvault client.
            PlatformConnectionData vSphereConnection = context.PlatformConnections.FirstOrDefault(p => p.ConnectionId == connectionId);
            VSphereConnectionData connectionData = null;
            connectionData = new VSphereConnectionData(vSphereConnection);

            // This is stored in an instance field, so each job keeps its own host server name.
            backupVmHostServerUrl = new BackupRestorePointHostInfo(connectionData.HostServerUrl, connectionData.UserName).ServerName;

            var commvaultClient = new CommvaultClient(_commvaultConnection.WebConsoleUrl, _commvaultConnection.UserName, _commvaultConnection.Password);
            // A token is obtained up front, before the first Commvault request in this method.
            await commvaultClient.GetToken();

            var associationList = new List<Associations>();

            var subClientId = _subClientId;
            // A supplied subclient id skips backup set and subclient creation, and also leaves
            // commvaultBackupAttachedVMs unchanged.
            if (!string.IsNullOrEmpty(subClientId))
            {
                // The existing subclient is only fetched to build its association; its content is
                // not changed.
                var getSubclientResponse = await commvaultClient.GetSubClientAsync(subClientId);

                if (getSubclientResponse.Errors != null)
                {
                    throw new SelbeLixOpError("Failed to create Commvault VMWare subclient");
                }

                // Only the first SubClientProperties entry is used.
                var entity = getSubclientResponse.SubClientProperties[0].SubClientEntity;

                //Backup subclientEntity
                var backupSubClient = CreateAssociation(entity, "vmware");
                associationList.Add(backupSubClient);
            }
            else
            {
                // Same check-then-create as CreateBackupSetIfNotExists, but awaited and keyed on
                // the host server name.
                if (!IsBackupSetAlreadyExist(commvaultClient, backupVmHostServerUrl, backSetName))
                {
                    var requestBackupSet = new AppCreateBackupset(new RequestAssociation(new RequestEntity(applicationId: "3",
                    backupsetName: backSetName, clientName: backupVmHostServerUrl, platform: input.VMPlatform)));

                    await commvaultClient.CreateBackupsetAsync(requestBackupSet);
                }

                // All selected VMware VMs go into one subclient on the single host-server client,
                // unlike Hyper-V's one subclient per agent.
                BackupJobVMList vmWareVmList = AddVMWareVMs(context, subscriptionId, connectionId, connectionType, input.VirtualMachines);

                var commvaultUnamangedVmsSet = new List<string>();

                foreach (var item in vmWareVmList.VMList)
                {
                    // Names from every group are flattened into one list that becomes the
                    // subclient content.
                    commvaultUnamangedVmsSet.AddRange(item.VMNames);
                }

                var commonProperties = GetCommonProperties(context, input.BackupConnectionId);

                var createSubClientResponse = await this.CreateSubClientVMWare(commvaultClient, backSetName, backupVmHostServerUrl, input.VMPlatform, commvaultUnamangedVmsSet, commonProperties);

                // Reading back the new subclient confirms creation and returns the content
                // Commvault accepted.
                var backupSubclientGetResponse = await
                commvaultClient.GetSubClientAsync(createSubClientResponse.Response.Entity.SubClientId.ToString());

                if (backupSubclientGetResponse.Errors != null)
                {
                    throw new SelbeLixOpError("Failed to create Commvault VMWare subclient");
                }
                else
                {
                    // Records the VM names Commvault reports as attached, for use by the base job.
                    commvaultBackupAttachedVMs.AddRange(backupSubclientGetResponse.SubClientProperties[0].Content.Children.Select(c => c.Name).ToList());

                    var subClientEntity = backupSubclientGetResponse.SubClientProperties[0].SubClientEntity;

                    var backupSubClient = CreateAssociation(subClientEntity, "vmware");

                    associationList.Add(backupSubClient);
                }
            }

            // At this point associationList holds exactly one association, from either branch.
            var createTaskResponse = await CreateTask(commvaultClient, associationList);

            var taskId = createTaskResponse.TaskId;

            var backupJobDetail = new BackupJobDetail
            {
                BackupPlatform = input.VMPlatform,
                Name = input.Name,
                Description = jobDesc,
                TaskId = taskId.ToString(),
            };
            return backupJobDetail;
        }

        public bool IsBackupSetAlreadyExist(CommvaultClient commvaultClient, string hostName, string backupSetName)
        {
            // This waits synchronously on the async calls. FirstOrDefault returns null when no
            // pseudo client has this exact, case-sensitive name, and then no backup set exists.
            var vsClientsList = commvaultClient.GetPseudoClientsAsync().Result.VSPseudoClientsList
                            .FirstOrDefault(p => p.Client.ClientName == hostName);

            // Each false return means "create the backup set", including when the pseudo client
            // for the host is not found at all.
            if (vsClientsList == null) return false;

            // Backup sets are listed by the numeric client id of the matched pseudo client.
            var backupsetResponse = commvaultClient.ListBackupsetAsync(vsClientsList.Client.ClientId.ToString()).Result;

            if (backupsetResponse == null) return false;

            // Matching needs both the exact client name and the exact backup set name.
            var backupset = backupsetResponse.BackupsetProperties.FirstOrDefault(x => x.CommvaultEntity.ClientName == hostName
                            && x.CommvaultEntity.BackupsetName.Equals(backupSetName));

            if (backupset == null) return false;

            // Any backup set found here already matched the name above, so reaching this line
            // yields true.
            return backupset.CommvaultEntity.BackupsetName.Equals(backupSetName);
        }

        /// <summary>
        /// Builds one Commvault schedule from the job input for all given associations and returns
        /// Commvault's create-task response.
        /// </summary>
        public async Task<CommvaultCreateTaskResponse> CreateTask(CommvaultClient commvaultClient, List<Associations> associationList)
        {
            string backupType = "2";
            // Retention is taken from input.RetentionPoints and sent as text with the media
            // options.
            MediaOpt mediaOpt = new MediaOpt(backupType, input.RetentionPoints.ToString());
            BackupOpts backupOption = new BackupOpts(backupLevel: "1", collectMetaInfo: "false", mediaOpts: mediaOpt);
            Options options = new Options(backup: backupOption);

            // The schedule's time zone is fixed here and does not depend on the input.
            TimeZones timeZone = new TimeZones(timeZoneName: "India_Standard_Time", timeZoneId: "23");

            // this will be fixed as per the designed value
            string freqInterval = "1";
            // These defaults remain for daily and unrecognised frequencies; only the monthly and
            // weekly branches change them.
            string freqRecurrenceFactor = "1";
            string freqRelativeInterval = "1";

            // Frequency text is compared ignoring case, so Monthly and MONTHLY match too.
            if (input.SchedulingFrequency.ToLower() == "monthly".ToLower())
            {

                // From here on, FreqType carries this code (Commvault's monthly relative type: the
                // given day of the given week of each month) instead of the word "monthly". Because
                // input is a field, the change is visible to every later reader of
                // input.SchedulingFrequency on this instance. The weekly check below therefore
                // never matches for a monthly job.
                input.SchedulingFrequency = "32";

                // For monthly schedules the interval is the plain mapped day number, not the bit
                // value used for weekly schedules.
                freqInterval = WeekMapper(input.DayOfWeek);

                // The relative interval picks which week of the month the chosen day falls in.
                freqRelativeInterval = CommvaultMonthMapper(input.WeekOfMonth);
            }

            // For this check to be reached correctly, the monthly branch must already have
            // replaced the frequency text. Weekly and daily jobs send Commvault's codes for them
            // (8 and 4); any other value keeps the default intervals of "1" and is passed through
            // unchanged as FreqType.
            if (input.SchedulingFrequency.ToLower() == "weekly".ToLower())
            {
                input.SchedulingFrequency = "8";
                // Weekly schedules send the day as a single bit, see CommvaultWeekMapper.
                freqInterval = CommvaultWeekMapper(input.DayOfWeek);
            }
            else if (input.SchedulingFrequency.ToLower() == "daily".ToLower())
            {
                input.SchedulingFrequency = "4";
            }


            // ActiveStartDate is today's UTC date formatted day/month/year, and ActiveStartTime
            // appends ":0" to ScheduleTime, so a ScheduleTime of 14 is sent as 14:0.
            Pattern pattern = new Pattern()
            {
                TimeZone = timeZone,
                ActiveStartDate = DateTime.UtcNow.ToString("dd/MM/yyyy"),
                ActiveStartTime = $"{input.ScheduleTime}:0",
                Description = jobDesc,
                FreqRelativeInterval = freqRelativeInterval,
                FreqInterval = freqInterval,
                FreqRecurrenceFactor = freqRecurrenceFactor,
                FreqType = input.SchedulingFrequency,
            };

            // The schedule name is derived from jobFullName, like the backup set and subclient
            // names.
            string backupScheduleName = CommvaultHelpers.GetBackupScheduleName(jobFullName);

            SubTask subTask = new SubTask(operationType: "128", subTaskType: "128", subTaskName: backupScheduleName);

            TaskFlags taskFlags = new TaskFlags(disabled: "false");

            // The association list decides whether a single-subclient task or a grouped task with
            // an app group is built.
            var taskInfo = CreateTaskInfo(associationList, taskFlags, options, pattern, subTask);
            // The association list is attached as a new list holding the same association objects.
            taskInfo.AssociationList = new List<Associations>();
            taskInfo.AssociationList.AddRange(associationList);

            var request = new CommvaultCreateTaskXmlReq(taskInfo);

            // The schedule is created before any immediate backup, so a failure here starts none.
            var createTaskResponse = await commvaultClient.CreateScheduleAsync(request);

            foreach (var assoication in associationList)
            {
                // Immediate backups run only when RunBackupNow is set and the schedule returned a
                // non-empty TaskId.
                if (!string.IsNullOrEmpty(createTaskResponse.TaskId.ToString()) && input.RunBackupNow)
                {
                    // Each subclient gets its own full backup job, started one after another.
                    var backupResponse = await commvaultClient.StartFullBackupJobAsync(assoication.SubclientId);

                    // The first subclient whose start returns an empty TaskId stops the loop with
                    // an error; backups already started keep running.
                    if (string.IsNullOrEmpty(backupResponse.TaskId.ToString()))
                    {
                        throw new SelbeLixOpError("Commvault backup job start failed : " + backupResponse.Errors);
                    }
                }
            }
            return createTaskResponse;
        }

        public TaskInfo CreateTaskInfo(List<Associations> associationList, TaskFlags taskFlags, Options options, Pattern pattern, SubTask subTask)
        {
            // A lone subclient gets a task with no name and no app group; two or more get a task
            // named after input.Name and an app group.
            if (associationList.Count == 1)
            {
                global::SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.XmlRequests.Tasks tasks = new global::SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.XmlRequests.Tasks(taskFlags, "2", "1", "1", "0", null);
                return new TaskInfo(options: new SubTasks(options, pattern, subTask), task: tasks, appGroup: null);
            }

            global::SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.XmlRequests.Tasks tasks1 = new global::SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.XmlRequests.Tasks(taskFlags, "2", "1", "1", "1", input.Name);
            SubTasks subTasks = new SubTasks(options, pattern, subTask);
            AppGroup appGroup = new AppGroup(new AppTypes(appTypeName: "3"));

            return new TaskInfo(options: subTasks, task: tasks1, appGroup: appGroup);
        }
        public Associations CreateAssociation(CommvaultEntity subClientEntity, string platform)
        {
            //Backup subclientEntity
            var appId = subClientEntity.ApplicationId.ToString();
            var backupsetId = subClientEntity.BackupsetId.ToString();
            var clientId = subClientEntity.ClientId.ToString();
            var clientName = subClientEntity.ClientName;
            var instanceId = subClientEntity.InstanceId.ToString();
            var subclientId = subClientEntity.SubClientId.ToString();
            try
            {
                string backupSetName = CommvaultHelpers.GetBackupSetName(jobFullName);
                // The backup set name is derived again from jobFullName instead of being taken
                // from the entity; all ids are copied as text.
                Associations backupSubClient = new Associations("3", appId, backupSetName, backupsetId, clientName, clientId, platform, instanceId, jobFullName, subclientId);
                return backupSubClient;
            }
            catch (Exception ex)
            {

                // Any exception from building the association is rethrown to the caller.
                throw ex;
            }
        }

        public string WeekMapper(string input)
        {
            // Returns the mapped day number as text, for example 3 becomes "3".
            return _backupJobMapper.DayOfWeek[input].ToString();
        }

        public string CommvaultWeekMapper(string input)
        {
            var dayOfWeek = _backupJobMapper.DayOfWeek[input];
            // Converts the day number into a one-bit mask: day 1 gives 2^0 = 1, day 3 gives 2^2 =
            // 4, day 7 gives 2^6 = 64.
            dayOfWeek = (int)(Math.Pow(2, dayOfWeek - 1));
            return dayOfWeek.ToString();
        }

        public string CommvaultMonthMapper(string input)
        {
            // Returns the mapped week-of-month number as text; CreateTask calls this only for
            // monthly schedules.
            return _backupJobMapper.WeekOfMonth[input].ToString();
        }
    }
}
