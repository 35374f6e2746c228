/*
 * Manages the stored platform connections for several platforms: it lists them, validates and
 * saves them, seeds them with default resource commands and configures their networks. Methods
 * that touch storage create a repository from the factory and dispose it before returning, so no
 * repository state is shared between calls. List methods filter stored records by connection type,
 * wrap each one in a per-platform output object, log any exception and return whatever list was
 * built. Add and update paths first check credentials against the live platform, then run license
 * or quota checks on add, save the connection and attach the system commands from the manifest
 * cache. Network methods compare a new network selection with the selections subscriptions already
 * use before saving it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Platforms.Aws;
using SelbeLix.WAP.VConnect.Platforms.Azure;
using SimpleClient;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Azure;
using SelbeLix.WAP.VConnect.DataContracts.OpenStack;
using SelbeLix.WAP.VConnect.DataContracts.WindowsServer;
using SelbeLix.WAP.VConnect.DataContracts.CustomConnection;
using SelbeLix.WAP.VConnect.Api.Data;
using System.Data.SqlClient;
using System.Data;
using System.Data.Entity;
using SelbeLix.WAP.VConnect.DataContracts.Commvault;
using SelbeLix.WAP.VConnect.DataContracts.Veeam;
using SelbeLix.WAP.Common.PowerShell;
using CompatCheckAndMigrate.Helpers;
using SelbeLix.WAP.SpfClient.Common;
using SelbeLix.WAP.VConnect.DataContracts.Aws;
using PropertyKeys = SelbeLix.WAP.Common.VConnectConstants.CustomProperties;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using System.Linq.Expressions;
using System.IO;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.Platforms.Commvault;
using SelbeLix.WAP.VConnect.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.Common.Service;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.SpfClient;
using SelbeLix.WAP.VConnect.Common.ResourceCommands;
using Microsoft.Azure.Management.Compute;

namespace SelbeLix.WAP.VConnect.Api.Service
{
	/// <summary>
	/// Holds no per-request state besides the repository factory and the admin flag, so the only
	/// state shared across instances is the static manifest cache.
	/// </summary>
	public class VConnectConnectionsService : AbstractService
	{
		/// <summary>
		/// Called once per operation; each repository it creates is disposed at the end of that
		/// operation's using block.
		/// </summary>
		private readonly IVConnectRepositoryFactory _vconnectRepositoryFactory;
		public const string scoperangeforschedtasksetup = "scoperangeforschedtasksetup";

		/// <summary>
		/// isAdmin is only forwarded to AbstractService; this class does not read it.
		/// </summary>
		public VConnectConnectionsService(IVConnectRepositoryFactory repositoryFactory, bool isAdmin)
			: base(isAdmin)
		{
			_vconnectRepositoryFactory = repositoryFactory;
		}

		/// <summary>
		/// Shared by all instances; it stays null until DefaultCommands is first read and then
		/// holds the loaded manifests for the life of the process.
		/// </summary>
		private static List<ResourceCommandManifest> _defaultCommands;
		private static readonly object LoadCommandLockObject = new object();
		public static List<ResourceCommandManifest> DefaultCommands
		{
			get
			{
				// Double-checked locking: the outer test skips the lock once the manifests are
				// loaded, and the inner test stops a thread that waited on the lock from loading
				// them a second time.
				if (_defaultCommands == null)
				{
					lock (LoadCommandLockObject)
					{
						if (_defaultCommands == null)
						{
							_defaultCommands = ResourceCommandsHelper.LoadDefaultCommandManifests();
						}
					}
				}
				return _defaultCommands;
			}
		}

		/// <summary>
		/// Wraps every stored SpfVmCloud record. If anything throws, the error is logged and the
		/// list built so far is returned, so callers cannot tell a failure from having no
		/// connections.
		/// </summary>
		public List<SpfVmCloudConnectionOut> GetSpfVmCloudConnections()
		{
			List<SpfVmCloudConnectionOut> connections = new List<SpfVmCloudConnectionOut>();
			try
			{
				using (var vconnectRepository = _vconnectRepositoryFactory.Create())
				{
					// ToList reads all rows while the repository is still open, before the using
					// block disposes it.
					List<IConnectionData> spfVmCloudConnections = vconnectRepository.GetPlatformConnections(ConnectionTypeEnum.SpfVmCloud).ToList();

					foreach (IConnectionData conn in spfVmCloudConnections)
					{
						SpfVmCloudConnectionOut spfVmcloudConnection = new SpfVmCloudConnectionOut(conn);
						connections.Add(spfVmcloudConnection);
					}
				}
			}
			catch (Exception ex)
			{
				EventLogLogger.LogError("Error in GetSpfVmCloudConnections" + ex);
			}
			return connections;
		}

		/// <summary>
		/// Same pattern as the SpfVmCloud list, for SqlServer records.
		/// </summary>
		public List<SqlServerConnectionOut> GetSqlServerConnections()
		{
			List<SqlServerConnectionOut> connections = new List<SqlServerConnectionOut>();
			try
			{
				using (var vconnectRepository = _vconnectRepositoryFactory.Create())
				{
					List<IConnectionData> sqlServerConnections = vconnectRepository.GetPlatformConnections(ConnectionTypeEnum.SqlServer).ToList();

					foreach (IConnectionData conn in sqlServerConnections)
					{
						SqlServerConnectionOut sqlServerConnection = new SqlServerConnectionOut(conn);
						connections.Add(sqlServerConnection);
					}
				}
			}
			catch (Exception ex)
			{
				EventLogLogger.LogError("Error in GetSqlServerConnections" + ex);
			}

			return connections;
		}

		/// <summary>
		/// Same pattern, for Azure subscription connections.
		/// </summary>
		public List<AzureConnectionOut> GetAzureSubscriptionConnections()
		{
			List<AzureConnectionOut> connections = new List<AzureConnectionOut>();
			try
			{
				using (var vconnectRepository = _vconnectRepositoryFactory.Create())
				{
					List<IConnectionData> azureConnections = vconnectRepository.GetPlatformConnections(ConnectionTypeEnum.Azure).ToList();

					foreach (IConnectionData conn in azureConnections)
					{
						AzureConnectionOut azureConnection = new AzureConnectionOut(conn);
						connections.Add(azureConnection);
					}
				}
			}
			catch (Exception ex)
			{
				EventLogLogger.LogError("Error in GetAzureSubscriptionConnections" + ex);
			}

			return connections;
		}

		/// <summary>
		/// Same pattern, for Aws records.
		/// </summary>
		public List<AwsConnectionOut> GetAwsConnections()
		{
			List<AwsConnectionOut> connections = new List<AwsConnectionOut>();
			try
			{
				using (var vconnectRepository = _vconnectRepositoryFactory.Create())
				{
					List<IConnectionData> awsConnections = vconnectRepository.GetPlatformConnections(ConnectionTypeEnum.Aws).ToList();

					foreach (IConnectionData conn in awsConnections)
					{
						AwsConnectionOut conn2 = new AwsConnectionOut(conn);
						connections.Add(conn2);
					}
				}
			}
			catch (Exception ex)
			{
				EventLogLogger.LogError("Error in GetAwsConnections" + ex);
			}

			return connections;
		}

		/// <summary>
		/// Returns both Azure and Aws connections as base objects; the filter is the only thing
		/// that decides which types qualify as targets.
		/// </summary>
		public List<PlatformConnectionImplBase> GetMigrationTargetPlatformConnections(string sourcePlatformType = null)
		{
			List<PlatformConnectionImplBase> connections = new List<PlatformConnectionImplBase>();
			try
			{
				using (var vconnectRepository = _vconnectRepositoryFactory.Create())
				{
					// The filter is built as an expression tree so GetPlatformConnections receives
					// it as a predicate it can apply to the stored records.
					Expression<Func<IConnectionData, bool>> filter = x => x.ConnectionType == ConnectionTypeEnum.Azure || x.ConnectionType == ConnectionTypeEnum.Aws;
					List<IConnectionData> connectionsData = vconnectRepository.GetPlatformConnections(filter).ToList();
					foreach (IConnectionData c in connectionsData)
					{
						connections.Add(new PlatformConnectionImplBase(c));
					}
				}
			}
			catch (Exception ex)
			{
				EventLogLogger.LogError("Error in GetMigrationTargetPlatformConnections" + ex);
			}
			return connections;
		}

		/// <summary>
		/// Same list pattern, for Veeam backup connections; ValidateVeeamConnection also uses this
		/// list for its duplicate check.
		/// </summary>
		public List<VeeamBackupConnectionOut> GetVeeamConnections()
		{
			List<VeeamBackupConnectionOut> connections = new List<VeeamBackupConnectionOut>();
			try
			{
				using (var vconnectRepository = _vconnectRepositoryFactory.Create())
				{
					List<IConnectionData> backupConnections = vconnectRepository.GetPlatformConnections(ConnectionTypeEnum.Veeam).ToList();

					foreach (IConnectionData conn in backupConnections)
					{
						VeeamBackupConnectionOut conn2 = new VeeamBackupConnectionOut(conn);
						connections.Add(conn2);
					}
				}
			}
			catch (Exception ex)
			{
				EventLogLogger.LogError("Error in GetVeeamConnections" + ex);
			}

			return connections;
		}

		/// <summary>
		/// Same list pattern, for Commvault connections.
		/// </summary>
		public List<CommvaultConnectionOut> GetCommvaultConnections()
		{
			List<CommvaultConnectionOut> connections = new List<CommvaultConnectionOut>();
			try
			{
				using (var vconnectRepository = _vconnectRepositoryFactory.Create())
				{
					List<IConnectionData> commvaultConnections = vconnectRepository.GetPlatformConnections(ConnectionTypeEnum.Commvault).ToList();

					foreach (IConnectionData conn in commvaultConnections)
					{
						CommvaultConnectionOut conn2 = new CommvaultConnectionOut(conn);
						connections.Add(conn2);
					}
				}
			}
			catch (Exception ex)
			{
				EventLogLogger.LogError("Error in GetCommvaultConnections" + ex);
			}
			return connections;
		}

		public List<OpenStackConnectionOut> GetOpenStackConnections()
		{
			List<OpenStackConnectionOut> connections = new List<OpenStackConnectionOut>();
			try
			{
				using (var vconnectRepository = _vconnectRepositoryFactory.Create())
				{
					// Casts the repository to IVConnectDataContext and queries PlatformConnections
					// directly instead of calling GetPlatformConnections. A repository that does
					// not implement that interface throws InvalidCastException here, which the
					// catch logs.
					var awsConnections = ((IVConnectDataContext)vconnectRepository).PlatformConnections.Where(x => x.ConnectionType == ConnectionTypeEnum.OpenStack).ToList();

					foreach (PlatformConnectionData conn in awsConnections)
					{
						OpenStackConnectionOut connection = new OpenStackConnectionOut(conn);
						connections.Add(connection);
					}
				}
			}
			catch (Exception ex)
			{
				EventLogLogger.LogError("Error in GetOpenStackConnections" + ex);
			}
			return connections;
		}

		/// <summary>
		/// Same list pattern, for Custom connections.
		/// </summary>
		public List<CustomConnectionOut> GetCustomConnections()
		{
			List<CustomConnectionOut> connections = new List<CustomConnectionOut>();
			try
			{
				using (var vconnectRepository = _vconnectRepositoryFactory.Create())
				{
					List<IConnectionData> customConnections = vconnectRepository.GetPlatformConnections(ConnectionTypeEnum.Custom).ToList();

					foreach (IConnectionData conn in customConnections)
					{
						CustomConnectionOut customConnection = new CustomConnectionOut(conn);
						connections.Add(customConnection);
					}
				}
			}
			catch (Exception ex)
			{
				EventLogLogger.LogError("Error in GetCommvaultConnections" + ex);
			}
			return connections;
		}

		public List<DataDomainConnectionOut> GetDataDomainConnections()
		{
			List<DataDomainConnectionOut> connections = new List<DataDomainConnectionOut>();
			try
			{
				using (var vconnectRepository = _vconnectRepositoryFactory.Create())
				{
					// Uses the same direct data-context query as the OpenStack list.
					var platformConnections = ((IVConnectDataContext)vconnectRepository).PlatformConnections.Where(x => x.ConnectionType == ConnectionTypeEnum.DataDomain).ToList();

					foreach (PlatformConnectionData conn in platformConnections)
					{
						// Tenant-level records are removed only after each one is wrapped, because
						// IsTenantConnection is read from the wrapper and not from the stored
						// record.
						DataDomainConnectionOut connection = new DataDomainConnectionOut(conn);
						// do not list tenant level connections
						if(!connection.IsTenantConnection){
							connections.Add(connection);
						}
					}
				}
			}
			catch (Exception ex)
			{
				EventLogLogger.LogError(String.Format("Error in GetDataDomainConnections{0}", ex));
			}
			return connections;
		}

		/// <summary>
		/// Same list pattern, for WindowsServer connections.
		/// </summary>
		public List<WindowsServerConnectionOut> GetWindowsServerConnections()
		{
			List<WindowsServerConnectionOut> connections = new List<WindowsServerConnectionOut>();
			try
			{
				using (var vconnectRepository = _vconnectRepositoryFactory.Create())
				{
					List<IConnectionData> windowsServerConnections = vconnectRepository.GetPlatformConnections(ConnectionTypeEnum.WindowsServer).ToList();

					foreach (IConnectionData conn in windowsServerConnections)
					{
						WindowsServerConnectionOut conn2 = new WindowsServerConnectionOut(conn);
						connections.Add(conn2);
					}
				}
			}
			catch (Exception ex)
			{
				EventLogLogger.LogError("Error in GetWindowsServerConnections" + ex);
			}

			return connections;
		}

		/// <summary>
		/// Bulk save with none of the steps AddOrUpdatePlatformConnection performs: no platform
		/// validation, no license check and no default commands. It does nothing in demo mode.
		/// </summary>
		public void AddPlatformConnections(IEnumerable<IConnection> connections)
		{
			if (Utils.IsDemoMode)
			{
				return;
			}
			using (var vconnectRepository = _vconnectRepositoryFactory.Create())
			{
				foreach (var connection in connections)
				{
					vconnectRepository.AddPlatformConnection(connection, true);
				}
			}
		}

		/// <summary>
		/// Single throws unless exactly one record matches both the id and the type. The whole
		/// custom-property string is replaced, not merged with the stored value.
		/// </summary>
		public void UpdateConnectionCustomProperties(IConnection connection, string customProperties)
		{
			using (var vconnectRepository = _vconnectRepositoryFactory.Create())
			{
				var con = ((IVConnectDataContext)vconnectRepository).PlatformConnections.Single(x => x.ConnectionId == connection.ConnectionId &&
					x.ConnectionType == connection.ConnectionType);
				con.CustomPropertiesString = customProperties;
				((IBaseRepository)vconnectRepository).SaveChanges();
			}
		}

		/// <summary>
		/// Add/Update PlatformConnection.
		/// updateOnly is true - update existing connection
		/// updateOnly is false - add new connection
		/// </summary>
		public async Task AddOrUpdatePlatformConnection(IConnection connection, bool isUpdateOnly = false, ParamDef createNetworkParamDef = null)
		{
			// In demo mode nothing is validated or saved.
			if (Utils.IsDemoMode)
			{
				return;
			}
			// Validation runs before any repository is opened, so a validator that throws stops
			// the save. Types with no case here, such as OpenStack or Custom, are saved without
			// any live check.
			switch (connection.ConnectionType)
			{
				case ConnectionTypeEnum.Aws:
					ValidateAwsConnection(connection);
					break;
				case ConnectionTypeEnum.Azure:
                    // Builds an ARM compute client from the stored application credentials and
                    // lists the VM sizes for the default location. The result is discarded: the
                    // call only has to succeed, and any exception it raises propagates to the
                    // caller.
                    var azureConnection = new AzureConnection(new PlatformConnectionData(connection));
					var computeClient = await new ArmHelper(azureConnection.AADApplicationId, azureConnection.AADApplicationPassword, azureConnection.SubscriptionGuid, azureConnection.AADSubscriptionTenantId).GetComputeManagementClient();

					await computeClient.VirtualMachineSizes.ListAsync(azureConnection.DefaultLocation);
					break;
				case ConnectionTypeEnum.VCenter:
					ConfigureHostConnection(connection);
					break;
				case ConnectionTypeEnum.SpfVmCloud:
					ValidateSpfVmCloudConnection(connection);
					break;
				case ConnectionTypeEnum.Veeam:
					// Duplicate-server check first, then reachability of the backup server and,
					// when enabled, of the VM cloud server.
					ValidateVeeamConnection(connection, isUpdateOnly);
                    ValidateVeeamBackupCloudServerConnection(connection);
					break;
				case ConnectionTypeEnum.Commvault:
					await ValidateCommvaultConnection(connection);
					break;
				case ConnectionTypeEnum.WindowsServer:
					ValidateWindowsServerConnection(connection);
					break;
				case ConnectionTypeEnum.SqlServer:
					ValidateSqlServerConnection(connection);
					break;
			}
			using (var vconnectRepository = _vconnectRepositoryFactory.Create())
			{
				// Computed before branching because both the add path and the update path use it.
				// Only manifests for this connection type that are flagged
				// IsNeededForNewConnection are kept.
				List<ResourceCommandManifest> defaultCommands = DefaultCommands.Where(x => x.ConnectionType == connection.ConnectionType && x.IsNeededForNewConnection == true).ToList();
				if (!isUpdateOnly)
				{
					#region License checking
					// License and quota checks run only when adding, never on update.
					switch (connection.ConnectionType)
					{
						case ConnectionTypeEnum.VCenter:
							var vsphereConnection = new VSphereConnectionData(new PlatformConnectionData(connection));
							new VCenterHostLicenseService(_vconnectRepositoryFactory).CheckLicenseValidityForHost(vsphereConnection);
							break;
						case ConnectionTypeEnum.SpfVmCloud:
							var spfVmCloudConnection = new SpfVmCloudConnection(new PlatformConnectionData(connection));
							new SpfHostLicenseService(_vconnectRepositoryFactory).CheckLicenseValidityForHost(spfVmCloudConnection);
							break;
						case ConnectionTypeEnum.OpenStack:
							var openStackConnection = new OpenStackConnection(new PlatformConnectionData(connection));
							new OpenStackHostLicenseService(_vconnectRepositoryFactory).CheckLicenseValidityForHost(openStackConnection);
							break;
						case ConnectionTypeEnum.WindowsServer:
							// Adds one so the quota is checked against the total that includes the
							// connection being added; with 4 stored WindowsServer connections the
							// check receives 5.
							VConnectLicenseManager.CheckWindowsServerConnectionCountQuota(vconnectRepository.GetPlatformConnectionsCount(ConnectionTypeEnum.WindowsServer) + 1);
							break;
						case ConnectionTypeEnum.Custom:
							VConnectLicenseManager.CheckXaaSConnectionCountQuota(vconnectRepository.GetPlatformConnectionsCount(ConnectionTypeEnum.Custom) + 1);
							break;
					}
					#endregion
					// The commands are built from the object the repository returns rather than
					// from the input, so their ConnectionId comes from the saved record.
					var newConnection = vconnectRepository.AddPlatformConnection(connection, true);
					foreach (var c in defaultCommands)
					{
						var commandInput = GetResourceCommandInputFromManifest(newConnection, c);
						// Marks these commands as system-seeded, as opposed to user-created ones.
						commandInput.Source = ResourceCommandSource.System;
						vconnectRepository.AddCustomCommand(commandInput);
					}
					if (createNetworkParamDef != null)
					{
						ConfigureNetworks(vconnectRepository, newConnection, createNetworkParamDef);
					}
				}
				else
				{
					// On update the connection is saved first; then only manifest commands that
					// are missing are added.
					vconnectRepository.UpdatePlatformConnection(connection);
					foreach (var c in defaultCommands)
					{
						var commandInput = GetResourceCommandInputFromManifest(connection, c);
						commandInput.Source = ResourceCommandSource.System;
						// A command counts as already present when connection id, type, resource
						// type, resource status and display name all match. ScriptPath and
						// ParamDef are not compared, so a manifest change to those alone adds
						// nothing.
						if (!((IVConnectDataContext)vconnectRepository).ResourceCommands.Any(x => x.ConnectionId == connection.ConnectionId && x.ConnectionType == c.ConnectionType
						   && x.ResourceType == c.ResourceType && x.ResourceStatus == c.ResourceStatus && x.DisplayName == c.DisplayName))
						{
							vconnectRepository.AddCustomCommand(commandInput);
						}
					}
					if (createNetworkParamDef != null)
					{
						ConfigureNetworks(vconnectRepository, connection, createNetworkParamDef);
					}
				}
			}
		}

        /// <summary>
        /// Creates at most one network template per connection and saves it immediately.
        /// </summary>
        private void ConfigureNetworks(IVConnectRepository vConnectRepository, IConnection connection, ParamDef createNetworkParamDef)
		{
			// Template already exists. Do nothing.
			if (((IVConnectDataContext)vConnectRepository).VMTemplateDefs.Any(x => x.TemplateType == UITemplateType.NetworkTemplate && x.ConnectionId == connection.ConnectionId))
			{
				return;
			}

			// Add VM Template
			string name = String.Format(ParamDefHelper.CreateNetworkTemplateNameFormatUi, connection.ConnectionName, ((ConnectionTypeEnum)connection.ConnectionType).ToString(), CallLogOperationNames.CreateNetwork);

			// The parameter definition is serialized to JSON and encrypted, which is why
			// IsEncrypted is set to true on the stored template below.
			string paramDefString = ParamDefHelper.EncryptParamDef(ParamDefHelper.GetJson(createNetworkParamDef));
			VMTemplateDefData templateData = new VMTemplateDefData()
			{
				Description = "Create networks on the connection.",
				IsEnabled = true,
				Name = name,
				DisplayName = name,
				TemplateParamDefString = paramDefString,
				IsEncrypted = true,
				ConnectionId = connection.ConnectionId,
				ConnectionType = (ConnectionTypeEnum?)connection.ConnectionType,
				TemplateType = UITemplateType.NetworkTemplate,
				Platform = OSPlatform.Windows
			};

			((IVConnectDataContext)vConnectRepository).VMTemplateDefs.Add(templateData);
			((IBaseRepository)vConnectRepository).SaveChanges();
		}
		
        /// <summary>
        /// Validation only: it checks that the configured datacenter and cluster exist on the
        /// vSphere host and saves nothing.
        /// </summary>
        private void ConfigureHostConnection(IConnection vSphereConnection)
		{
            var con = new VSphereConnectionInfo(new PlatformConnectionData(vSphereConnection));
			VSphereClient client = new VSphereClient(
				con.Url, con.UserName, con.Password, con.IsNotDisableSSO, con.IsNotIgnoreCert
			);
			// The connection cache is turned off so the check performs a fresh login with the
			// credentials being saved.
			client.IsUseConnectionCache = false;

			ValidateConnectionDatacenterAndCluster(client, con.Datacenter, con.Cluster);
		}

		/// <summary>
		/// Retries the existence check until it succeeds, the time limit passes or the attempts run
		/// out; the last result decides.
		/// </summary>
		private void ValidateConnectionDatacenterAndCluster(VSphereClient client, string datacenter, string cluster)
		{
			SimpleClient.Providers.VSphereClientResult clientResult;

			bool isTimeout = false;
			int timeout = 60;
			// The loop condition c++ < 3 is true for c = 0, 1 and 2, so there are at most four
			// attempts in total.
			int c = 0;
			DateTime start = DateTime.UtcNow;
			do
			{
				clientResult = client.IsDatacenterAndClusterExists(datacenter, cluster);
				if (clientResult != null && clientResult.IsSuccess)
				{
					break;
				}
				// The 60-second limit is measured from before the first attempt and is only tested
				// after a failed attempt, so an attempt already running is not cut short.
				isTimeout = IsTimeout(start, timeout);
				if (isTimeout)
				{
					break;
				}
			}
			while (c++ < 3);
			// This reads the result of the last attempt, whichever condition ended the loop.
			if (!clientResult.IsSuccess)
			{
				string message = clientResult.Message;
				EventLogLogger.LogError(message);

				SelbeLixOpError.Throw(message);
			}
		}

		/// <summary>
		/// True once more than the given number of seconds have passed since the UTC start time.
		/// </summary>
		private bool IsTimeout(DateTime date, int seconds)
		{
			var timeout = TimeSpan.FromSeconds(seconds);
			return date + timeout < DateTime.UtcNow;
		}

		/// <summary>
		/// Guid.Parse throws FormatException when the stored stamp or cloud id is not a GUID. The
		/// return value of IsVmmStampAndCloudExists is not read. The VMM stamp credentials are then
		/// checked separately.
		/// </summary>
		private void ValidateSpfVmCloudConnection(IConnection connection)
		{
			SpfVmCloudConnection spfVmCloudConnection = new SpfVmCloudConnection(new PlatformConnectionData(connection));

			SpfClientFactory.GetSpfClient(spfVmCloudConnection).IsVmmStampAndCloudExists(Guid.Parse(spfVmCloudConnection.VmmStampId), Guid.Parse(spfVmCloudConnection.VmmCloudId));
			
			ValidateVMMInfo(spfVmCloudConnection.VmmStampName, spfVmCloudConnection.VmmStampUserName, spfVmCloudConnection.VmmStampPassword);
		}

		/// <summary>
		/// Rejects a second Veeam connection to the same backup server, comparing names
		/// case-insensitively. On update, the connection's own record is excluded by id.
		/// </summary>
		private void ValidateVeeamConnection(IConnection connection, bool isUpdateOnly)
		{
			var backupConn = new VeeamBackupConnectionIn(new PlatformConnectionData(connection));
            // GetVeeamConnections opens its own repository; if it fails it returns an empty list,
            // in which case no duplicate is found.
            if (GetVeeamConnections().Where(x => x.BackupServerName.Equals(backupConn.BackupServerName, StringComparison.InvariantCultureIgnoreCase)).Any(x => isUpdateOnly ? x.ConnectionId != connection.ConnectionId : true))
            {
				SelbeLixOpError.Throw("Connection with the same Backup Server already exists.");
			}
		}

		/// <summary>
		/// Checks that the required fields are present, then connects to the backup server with its
		/// SSL and port settings.
		/// </summary>
		private void ValidateVeeamBackupCloudServerConnection(IConnection connection)
		{
			var backupConn = new VeeamBackupConnectionIn(new PlatformConnectionData(connection));
			if (String.IsNullOrEmpty(backupConn.BackupServerName) || String.IsNullOrEmpty(backupConn.BackupUserName))
			{
				SelbeLixOpError.Throw("Backup Server name, username cannot be empty");
			}
			if (String.IsNullOrEmpty(backupConn.BackupPassword))
			{
				SelbeLixOpError.Throw("Backup Server password cannot be empty");
			}
            string errorMessage = null;
            if (!ScriptServerInfo.IsValid(backupConn.BackupServerName, backupConn.BackupUserName, backupConn.BackupPassword, backupConn.BackupServerIsUseSSL, backupConn.BackupServerPort, false, out errorMessage))
            {
				SelbeLixOpError.Throw("Unable to connect to backup server. Reason: " + errorMessage);
            }
            
            // The VM cloud server is validated only when Hyper-V backups and VM cloud backups are
            // both enabled.
            if (backupConn.IsHyperVBackupsEnabled && backupConn.IsVMCloudBackupsEnabled)
			{
				ValidateVMCloudServerConnection(backupConn.VMCloudServerInfo);
			}
		}

		/// <summary>
		/// Checks the SPF and VMM fields, finds the VMM stamp by name on the SPF server and checks
		/// the VMM credentials. The matching stamp id is written back into the object passed in.
		/// </summary>
		private void ValidateVMCloudServerConnection(VMCloudConnectionDetailsIn vmCloudServerInfo)
		{
			bool isSpfStampExist = false;
			if (String.IsNullOrEmpty(vmCloudServerInfo.SPFServerUrl) || String.IsNullOrEmpty(vmCloudServerInfo.SPFServerUsername))
			{
				SelbeLixOpError.Throw("SPF Server name, username cannot be empty");
			}
			if (String.IsNullOrEmpty(vmCloudServerInfo.SPFServerPassword))
			{
				SelbeLixOpError.Throw("SPF Server password cannot be empty");
			}
			if (String.IsNullOrEmpty(vmCloudServerInfo.VMMServerName) || String.IsNullOrEmpty(vmCloudServerInfo.VMMServerUsername))
			{
				SelbeLixOpError.Throw("VMM Server name, username cannot be empty");
			}
			if (String.IsNullOrEmpty(vmCloudServerInfo.VMMServerPassword))
			{
				SelbeLixOpError.Throw("VMM Server password cannot be empty");
			}
			try
			{
				// The client is created with SpfProviderVersionEnum.Unknown. The loop stops at the
				// first stamp whose name matches VMMServerName case-insensitively.
				foreach (SpfVmCloudStamp r in SpfClientFactory.GetSpfClient(vmCloudServerInfo.SPFServerUrl, vmCloudServerInfo.SPFServerUsername, vmCloudServerInfo.SPFServerPassword, SpfProviderVersionEnum.Unknown).GetSpfVmCloudStamps())
				{
					isSpfStampExist = r.StampName.Equals(vmCloudServerInfo.VMMServerName, StringComparison.InvariantCultureIgnoreCase);
					if (isSpfStampExist)
					{
						vmCloudServerInfo.VmmStampId = r.StampId.ToString();
						break;
					}
				}
				ValidateVMMInfo(vmCloudServerInfo.VMMServerName, vmCloudServerInfo.VMMServerUsername, vmCloudServerInfo.VMMServerPassword);
			}
			catch (Exception e)
			{
				SelbeLixOpError.Throw("Unable to connect to cloud server. Reason: " + e);
			}
			// Reached with no match when the SPF server has no stamp whose name equals
			// VMMServerName.
			if (!isSpfStampExist)
			{
				SelbeLixOpError.Throw(String.Format("Cloud server {0} does not exist on SPF Manager {1}", vmCloudServerInfo.VMMServerName, vmCloudServerInfo.SPFServerUrl));
			}
		}
		
		/// <summary>
		/// Connects to the VMM server without SSL and with port 0.
		/// </summary>
		private void ValidateVMMInfo(string vmmStampName, string vmmStampUserName, string vmmStampPassword)
		{
			string errMsg = null;
            if (!ScriptServerInfo.IsValid(vmmStampName, vmmStampUserName, vmmStampPassword, false, 0, false, out errMsg))
            {
				SelbeLixOpError.Throw("Unable to connect to Cloud Stamp server. Reason: " + errMsg);
            }
		}

		/// <summary>
		/// Obtaining a non-empty token from the Commvault REST API is taken as proof that the URL
		/// and credentials are valid.
		/// </summary>
		private async Task ValidateCommvaultConnection(IConnection connection)
		{
			var commvaultConn = new CommvaultConnectionIn(new PlatformConnectionData(connection));
			var commvaultClient = new CommvaultClient(commvaultConn.WebConsoleUrl, commvaultConn.UserName, commvaultConn.Password);
			var token = await commvaultClient.GetToken();
			if (String.IsNullOrEmpty(token))
			{
				SelbeLixOpError.Throw("Unable to retrieve token from CommVault rest api.");
			}
			if (commvaultConn.IsHyperVBackupsEnabled && commvaultConn.IsVMCloudBackupsEnabled)
			{
				ValidateVMCloudServerConnection(commvaultConn.VMCloudServerInfo);
			}
		}

		/// <summary>
		/// Looks up the configured VPC and then the subnet with the stored keys and region. EC2
		/// not-found codes become specific messages; any other EC2 error is passed on using its own
		/// message.
		/// </summary>
		public void ValidateAwsConnection(IConnection connection)
		{
			AwsConnection awsConnection = new AwsConnection(new PlatformConnectionData(connection));
			VConnectAwsClient awsClient = new VConnectAwsClient();
			awsClient.SetCreds(awsConnection.AwsAccessKeyId, awsConnection.AwsSecretAccessKey, awsConnection.RegionName);
			try
			{
				awsClient.GetVPC(awsConnection.VpcId);
				awsClient.GetSubnet(awsConnection.SubnetId);
			}
			catch (Amazon.EC2.AmazonEC2Exception ex)
			{
				switch (ex.ErrorCode)
				{
					case "InvalidVpcID.NotFound":
						throw new SelbeLixOpError("Invalid VPC!");
					case "InvalidSubnetID.NotFound":
						throw new SelbeLixOpError("Invalid Subnet!");
					default:
						throw new SelbeLixOpError(ex.Message);
				}
			}
		}

		/// <summary>
		/// The connection test runs while impersonating the stored user; the impersonation ends
		/// when the using block disposes it.
		/// </summary>
		public void ValidateWindowsServerConnection(IConnection connection)
		{
			WindowsServerConnection winServerConnection = new WindowsServerConnection(new PlatformConnectionData(connection));
			using (Impersonator.ImpersonateUser(winServerConnection.UserName, winServerConnection.Password))
			{
				if (!IISWebsiteHelper.ConnectToServer(winServerConnection.ComputerName, winServerConnection.UserName, winServerConnection.Password))
				{
					throw new Exception(String.Format("Unable to connect to Cloud Portal Server {0}.", connection.ConnectionName));
				}
			}
		}

		/// <summary>
		/// Uses SQL authentication through UserID and Password and sets no initial catalog. It
		/// returns true on success; any failure surfaces as an exception.
		/// </summary>
		public bool ValidateSqlServerConnection(IConnection connection)
		{
			var sqlServerConnection = new SqlServerConnection(new PlatformConnectionData(connection));

			SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder()
			{
				DataSource = sqlServerConnection.SqlServerName,
				UserID = sqlServerConnection.UserName,
				Password = sqlServerConnection.Password
			};
			string connstr = builder.ConnectionString;
			try
			{
				using (SqlConnection Conn = new SqlConnection(connstr))
				{
					Conn.Open();
					// The explicit Close is followed by Dispose at the end of the using block.
					if (Conn.State == ConnectionState.Open)
						Conn.Close();
                    return true;
				}
			}
			catch (Exception)
			{
				throw new Exception(String.Format("Unable to connect to Sql server {0}", sqlServerConnection.SqlServerName));
			}
		}

		/// <summary>
		/// Every stored platform connection is wrapped as VSphereConnectionData whatever its type.
		/// Any failure is logged and the list built so far is returned.
		/// </summary>
		public List<VSphereConnectionInfoOut> GetConnections()
		{
			List<VSphereConnectionInfoOut> connectionInfoOuts = new List<VSphereConnectionInfoOut>();
			try
			{
				using (var vconnectRepository = _vconnectRepositoryFactory.Create())
				{
					var dataItems = ((IVConnectDataContext)vconnectRepository).PlatformConnections.ToList();
					foreach (var connItem in dataItems)
					{
						var connection = BuildConnectionInfo(new VSphereConnectionData(connItem));
						connectionInfoOuts.Add(connection);
					}
				}
			}
			catch (Exception ex)
			{
				EventLogLogger.LogError("Error in GetConnections:" + ex);
			}

			return connectionInfoOuts;
		}

		/// <summary>
		/// Reads the vSphere settings and the networks, DVSwitches and datastores custom properties
		/// into one output object.
		/// </summary>
		private static VSphereConnectionInfoOut BuildConnectionInfo(VSphereConnectionData connectionData)
		{
			List<VSphereNetworkInfo> networks = null;
			List<VSphereDVSwitchInfo> dvSwitches = null;

			// Get network information from data store
			var customPropertiesString = connectionData.GetCustomProperty(PropertyKeys.OperationTemplatesDirectory);
			var networksJson = connectionData.GetCustomProperty(PropertyKeys.Networks);
			// An empty or missing property leaves Networks null instead of an empty list, and the
			// same applies to DVSwitches below.
			if (!string.IsNullOrEmpty(networksJson))
			{
				networks = Newtonsoft.Json.JsonConvert.DeserializeObject<List<VSphereNetworkInfo>>(networksJson);
			}
			
			string dvSwitchesJson = connectionData.GetCustomProperty(PropertyKeys.DVSwitches);
			if (!string.IsNullOrEmpty(dvSwitchesJson))
			{
				dvSwitches = Newtonsoft.Json.JsonConvert.DeserializeObject<List<VSphereDVSwitchInfo>>(dvSwitchesJson);
			}

			// Datastores is passed through as the raw property string and is not deserialized.
			var datastores = connectionData.GetCustomProperty(PropertyKeys.Datastores);

			// Build return type structure
			var connection = new VSphereConnectionInfoOut
			{
				IsNotDisableSSO = connectionData.IsNotDisableSSO,
				IsNotIgnoreCert = connectionData.IsNotIgnoreCert,
				Url = connectionData.HostServerUrl,
				UserName = connectionData.UserName,
				ConnectionId = connectionData.ConnectionId,
				ConnectionName = connectionData.ConnectionName,
				IsEnabledForProvisioning = connectionData.IsEnabledForProvisioning,
				IsEnabledForServiceRequests = connectionData.IsEnabledForServiceRequests,
				Datacenter = connectionData.Datacenter,
				Cluster = connectionData.Cluster,
				ConnectionType = connectionData.ConnectionType,
				OperationTemplatesDirectory = customPropertiesString,
				Networks = networks,
				DVSwitches = dvSwitches,
				Datastores = datastores
			};

            // License stays at its default when the record has no primary license.
            var license = connectionData.PrimaryLicense;
            if (license != null)
            {
				connection.License = BuildLicenseInfo(license);
			}
			return connection;
		}
		
        /// <summary>
        /// Copies stored license data. Unlike the LicenseInfo overload, it sets no HostServerUrl.
        /// </summary>
        private static LicenseInfoOut BuildLicenseInfo(LicenseData licenseInfo)
		{
			return new LicenseInfoOut
			{
				CostUnit = licenseInfo.CostUnit,
				EditionKey = licenseInfo.EditionKey,
				Evaluation = licenseInfo.Evaluation,
				ExpirationDate = licenseInfo.ExpirationDate,
				FileVersion = licenseInfo.FileVersion,
				IsValidLicenseKeySet = licenseInfo.IsValidLicenseKeySet,
				Name = licenseInfo.Name,
				ProductName = licenseInfo.ProductName,
				ProductVersion = licenseInfo.ProductVersion,
				Total = licenseInfo.Total,
				Used = licenseInfo.Used
			};
		}

		/// <summary>
		/// Add/Edit VSphere connection and license.
		/// updateOnly is true - update existing connection
		/// updateOnly is false - add new connection and license
		/// </summary>
		public void AddOrUpdateConnectionAndLicense(VSphereConnectionInfo connection, bool isUpdateOnly = false)
		{
			// In demo mode nothing is saved.
			if (Utils.IsDemoMode)
			{
				return;
			}
			// Only the IsVCenter flag sets the type; otherwise the type supplied by the caller is
			// kept.
			if (connection.IsVCenter)
			{
				connection.ConnectionType = ConnectionTypeEnum.VCenter;
			}

			// The URL is normalized before both update and add. A relative or malformed URL makes
			// the Uri constructor throw UriFormatException.
			connection.HostServerUrl = StandardizeHostUrl((string)connection.Url);

			using (var vconnectRepository = _vconnectRepositoryFactory.Create())
			{
				// Edit
				if (isUpdateOnly)
				{
					// An update saves the connection fields only; license data is not read again
					// here.
					vconnectRepository.UpdateConnection(connection);
					return;
				}

				#region Add
				// Add
				IVSphereConnectionData connectionData = vconnectRepository.AddConnectionAndLicenseAndSave(connection);
				new VCenterHostLicenseService(_vconnectRepositoryFactory).CheckLicenseValidityForHost(connectionData);

				#endregion
			}
		}

		/// <summary>
		/// Reads licenses from the live host and stores the first one. When the host reports none,
		/// neither the connection nor the license is updated.
		/// </summary>
		internal void UpdateHostLicenseData(VSphereConnectionInfo connection)
		{
			if (connection.IsVCenter)
			{
				connection.ConnectionType = ConnectionTypeEnum.VCenter;
			}
			
			SimpleClient.SimpleClient clientBase = new SimpleClient.SimpleClient(connection.Url, connection.UserName, connection.Password, connection.IsNotDisableSSO, connection.IsNotIgnoreCert);

			var licenses = clientBase.GetLicenses();
			if (licenses == null || licenses.Count <= 0)
			{
				return;
			}
            // The LicenseInfo overload is chosen because GetLicenses returns live client objects.
            connection.License = BuildLicenseInfo(licenses[0]);
            using (var vconnectRepository = _vconnectRepositoryFactory.Create())
			{
				vconnectRepository.UpdateConnection(connection);
				vconnectRepository.UpdateLicense(connection.ConnectionId, connection.License);
			}
		}

		/// <summary>
		/// Copies a license returned by the live client, including HostServerUrl.
		/// </summary>
		private static LicenseInfoOut BuildLicenseInfo(LicenseInfo licenseInfo)
		{
			return new LicenseInfoOut
			{
				CostUnit = licenseInfo.CostUnit,
				EditionKey = licenseInfo.EditionKey,
				Evaluation = licenseInfo.Evaluation,
				ExpirationDate = licenseInfo.ExpirationDate,
				FileVersion = licenseInfo.FileVersion,
				HostServerUrl = licenseInfo.HostServerUrl,
				IsValidLicenseKeySet = licenseInfo.IsValidLicenseKeySet,
				Name = licenseInfo.Name,
				ProductName = licenseInfo.ProductName,
				ProductVersion = licenseInfo.ProductVersion,
				Total = licenseInfo.Total,
				Used = licenseInfo.Used
			};
		}

		public static string StandardizeHostUrl(string connectHost)
		{
			Uri uri = new Uri(connectHost);
			string scheme = uri.Scheme;
			string name = uri.Host;
			int port = uri.Port;
			if (uri.IsDefaultPort)
			{
				return String.Format("{0}://{1}", scheme, name);
			}
			return String.Format("{0}://{1}:{2}", scheme, name, port);
		}

		/// <summary>
		/// Validates the script file and its extension, then updates or adds the command. The
		/// Custom quota is checked on add only.
		/// </summary>
		public void AddOrUpdateCustomCommand(ResourceCommandInput input, bool isUpdateOnly = false)
		{
			using (var vconnectRepository = _vconnectRepositoryFactory.Create())
			{
				#region Validation rules

				if (!String.IsNullOrEmpty(input.ScriptPath))
				{
					if (!File.Exists(input.ScriptPath))
					{
						throw new SelbeLixOpError("Command script not found!");
					}
				}

				// Path.GetExtension returns null or empty for a missing path, so Process and
				// Script commands with no ScriptPath are rejected. The comparison is
				// case-sensitive, so ".PS1" fails; other command types skip the extension check.
				var extension = Path.GetExtension(input.ScriptPath);
				if (input.Type == ResourceCommandType.Process && extension != ".psm1")
				{
					throw new SelbeLixOpError("For process commands only .psm1 scripts are supported");
				}
				if (input.Type == ResourceCommandType.Script && extension != ".ps1")
				{
					throw new SelbeLixOpError("For scripts only .ps1 files are supported.");
				}

				#endregion
				if (isUpdateOnly)
				{
					vconnectRepository.UpdateCustomCommand(input);
				}
				else
				{
					if (input.ConnectionType == ConnectionTypeEnum.Custom)
					{
						// Counts enabled Custom commands and adds one for the command being added.
						VConnectLicenseManager.CheckXaaSConnectionCommandCountQuota(vconnectRepository.GetEnabledCommandsCount(ConnectionTypeEnum.Custom) + 1);
					}
					vconnectRepository.AddCustomCommand(input);
				}
			}
		}

		/// <summary>
		/// ConnectionId comes from the connection and every other field from the manifest. Source
		/// is left for the caller to set.
		/// </summary>
		private static ResourceCommandInput GetResourceCommandInputFromManifest(IConnection connection, ResourceCommandManifest commandManifest)
		{
			return new ResourceCommandInput()
			{
				ResourceType = commandManifest.ResourceType,
				ConnectionType = commandManifest.ConnectionType,
				ConnectionId = connection.ConnectionId,
				ScriptPath = commandManifest.ScriptPath,
				ResourceStatus = commandManifest.ResourceStatus,
				DisplayName = commandManifest.DisplayName,
				ParamDef = commandManifest.ParamDef,
				Type = commandManifest.Type
			};
		}

		/// <summary>
		/// ToList enumerates the results before the using block disposes the repository. A null
		/// filter is passed straight to the repository.
		/// </summary>
		public List<IConnectionData> GetPlatformConnections(Expression<Func<IConnectionData, bool>> filter = null)
		{
			using (var vconnectRepository = _vconnectRepositoryFactory.Create())
			{
				return vconnectRepository.GetPlatformConnections(filter).ToList();
			}
		}

		/// <summary>
		/// Same materialize-before-dispose pattern as GetPlatformConnections.
		/// </summary>
		public List<ConnectionBasicInfo> GetPlatformConnectionBasicInfoss(Expression<Func<IConnectionData, bool>> filter = null)
		{
			using (var vconnectRepository = _vconnectRepositoryFactory.Create())
			{
				return vconnectRepository.GetAllConnectionBasicInfos(filter).ToList();
			}
		}

		/// <summary>
		/// Saves a vSphere network selection after the subscription check. Networks that
		/// subscriptions still use but the provider no longer offers are put back into the saved
		/// list.
		/// </summary>
		public string ConfigureNetworks(ConnectionNetworksIn input)
		{
			List<string> networkNameList = new List<string>();
			networkNameList.AddRange(input.Networks.Select(x => x.NetworkName).ToList());

			string errorResult;
			List<string> networksToCreateInfile;

			using (var vconnectRepository = _vconnectRepositoryFactory.Create())
			{
				errorResult = ConfigureNetworks(vconnectRepository, networkNameList, input.ConnectionId, input.ConnectionType, input.AvailableNetworks, out networksToCreateInfile);

				// Adding these names back keeps networks that subscriptions still reference in the
				// stored selection, even though the caller removed them.
				foreach (var networkName in networksToCreateInfile)
				{
					input.Networks.Add(new VSphereNetworkInfo() { NetworkName = networkName });
				}
				vconnectRepository.UpdateConnectionNetworks(input);
			}
			return errorResult;
		}

		/// <summary>
		/// Returns an empty string when no subscription is affected, a warning text when removed
		/// networks are no longer offered by the provider, and throws when a removed network is
		/// still available and in use.
		/// </summary>
		private string ConfigureNetworks(IVConnectRepository vconnectRepository, List<string> networkNameList,
			int connectionId, ConnectionTypeEnum connectionType, List<string> availableNetworks, out List<string> networksToCreateInfile)
		{
			List<SubscriptionConnectionInfo> subscriptionInfo = new List<SubscriptionConnectionInfo>();
			string connectionErrors = string.Empty;
			networksToCreateInfile = new List<string>();
			availableNetworks = availableNetworks ?? new List<string>();
			bool isNetworkInUse = false;
			// Loads the subscription links for this connection id and type, eager-loading
			// Subscription and Connection. Links whose connection is not enabled for provisioning
			// are skipped.
			var tenants = ((IVConnectDataContext)vconnectRepository).SubscriptionConnections.Include(x => x.Subscription).Include(x => x.Connection)
				.Where(x => x.ConnectionType == connectionType && x.Connection.IsEnabledForProvisioning && x.ConnectionId == connectionId).ToList();

			// Groups the links by their Networks property and keeps one per distinct value, so
			// subscriptions with identical selections are checked once.
			subscriptionInfo = tenants.GroupBy(x => x.GetCustomProperty(PropertyKeys.Networks))
				.Select(x => x.FirstOrDefault()).Select(x => new SubscriptionConnectionInfo(x, x.Connection.ConnectionName, x.Connection.IsEnabledForServiceRequests, x.Connection.IsExclusiveToTenant(x.SubscriptionId))).ToList();

			foreach (var item in subscriptionInfo)
			{
                // The name is null when no link for this subscription has a loaded Subscription.
                string subscriptionName = tenants.FirstOrDefault(x => x.SubscriptionId == item.SubscriptionId)?.Subscription?.SubscriptionName;

				var networks = item.GetCustomProperty(PropertyKeys.Networks);
				if (!String.IsNullOrEmpty(networks))
				{
					// get network names
					var networkNames = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(networks);
					if (networkNames != null)
					{
						// selected networks removed from the connection
						var networkDiff = networkNames.Except(networkNameList).ToList();
						if (networkDiff.Count > 0)
						{
							// removed networks not available on provider level
							var networkToCreateDiff = networkDiff.Except(availableNetworks).ToList();
							// Example: a subscription uses [A,B] and the new list is [A], so the
							// diff is [B]. With available [] the create-list is [B], equal to the
							// diff, so B is reported and kept. With available [B] the create-list
							// is empty, so the network counts as in use.
							if (networkToCreateDiff.Count > 0 && networkToCreateDiff.OrderBy(x => x).SequenceEqual(networkDiff.OrderBy(x => x)))
							{
								networksToCreateInfile = networkToCreateDiff;
								// create errors string
								var errors = string.Join(",", networkToCreateDiff);
								connectionErrors = String.Format("{0}-Subscription {2} has selected network(s): {1}.{3}", connectionErrors, errors, subscriptionName, Environment.NewLine);
								EventLogLogger.LogError(string.Format("Networks {0} to be created. They are invalid for tenant {1}.", errors, subscriptionName));
								continue;
							}
							// A removed network that the provider still offers is treated as in
							// use, which stops the loop and causes the throw below.
							isNetworkInUse = true;
							break;
						}
					}
				}
			}
			if (isNetworkInUse)
			{
				throw new SelbeLixOpError("This Network is being used by Subscription.");
			}
			if (String.IsNullOrEmpty(connectionErrors))
			{
				return String.Empty;
			}
			// The warning starts with two line breaks and then lists one line per affected
			// subscription.
			return String.Format("{0}{0}Some subscriptions are using INVALID selected network. Please provision them manually{0}{1}", Environment.NewLine, connectionErrors);
		}

		/// <summary>
		/// OpenStack variant of the network check; the type comes from the input.
		/// </summary>
		public string ConfigureOpenStackConnectionNetworks(OpenStackConnectionNetworks input)
		{
			List<string> networkNameList = new List<string>();
			networkNameList.AddRange(input.Networks.Select(x => x.NetworkName).ToList());

			string errorResult;
			List<string> networksToCreateInfile;

			using (var vconnectRepository = _vconnectRepositoryFactory.Create())
			{
				errorResult = ConfigureNetworks(vconnectRepository, networkNameList, input.ConnectionId, input.ConnectionType, input.AvailableNetworks, out networksToCreateInfile);

				foreach (var networkName in networksToCreateInfile)
				{
					input.Networks.Add(new OpenStackNetworkInfo() { NetworkName = networkName });
				}
				vconnectRepository.UpdateOpenStackConnectionNetworks(input);
			}
			return errorResult;
		}

		/// <summary>
		/// Azure variant of the network check, matching networks by Name.
		/// </summary>
		public string ConfigureAzureConnectionNetworks(AzureNetworksInfo input)
		{
			List<string> networkNameList = new List<string>();
			networkNameList.AddRange(input.Networks.Select(x => x.Name).ToList());

			string errorResult;
			List<string> networksToCreateInfile;

			using (var vconnectRepository = _vconnectRepositoryFactory.Create())
			{
				errorResult = ConfigureNetworks(vconnectRepository, networkNameList, input.ConnectionId, input.ConnectionType, input.AvailableNetworks, out networksToCreateInfile);

				foreach (var networkName in networksToCreateInfile)
				{
					input.Networks.Add(new AzureNetworkInfo() { Name = networkName });
				}
				vconnectRepository.UpdateAzureConnectionNetworks(input);
			}
			return errorResult;
		}

		/// <summary>
		/// Saves the Azure networks directly, with no subscription check.
		/// </summary>
		public void ConfigureAzureConnectionNetworks(AzureConnection.AzureConnectionNetworksIn input)
		{
			using (var vconnectRepository = _vconnectRepositoryFactory.Create())
			{
				vconnectRepository.UpdateAzureConnectionNetworks(input);
			}
		}

		/// <summary>
		/// Saves the DVSwitch selection directly, with no subscription check.
		/// </summary>
		public void ConfigureDVSwitches(ConnectionDVSwitchesIn input)
		{
			using (var vconnectRepository = _vconnectRepositoryFactory.Create())
			{
				vconnectRepository.UpdateConnectionDVSwitches(input);
			}
		}

        // For SCVMM connections only
        public string ConfigureNetworks(ConnectionSpfNetworksIn input)
        {
            // Same flow as the vSphere overload, but the connection type is always SpfVmCloud.
            List<string> networkNameList = new List<string>();
            networkNameList.AddRange(input.Networks.Select(x => x.Name).ToList());

            var errorResult = String.Empty;
            List<string> networksToCreateInfile = new List<string>();
            
			using (var vconnectRepository = _vconnectRepositoryFactory.Create())
			{
				errorResult = ConfigureNetworks(vconnectRepository, networkNameList, input.ConnectionId, ConnectionTypeEnum.SpfVmCloud, input.AvailableNetworks, out networksToCreateInfile);

				foreach (var networkName in networksToCreateInfile)
				{
					input.Networks.Add(new SpfNetworkInfo() { Name = networkName });
				}
				vconnectRepository.UpdateConnectionNetworks(input);
			}
            return errorResult;
        }

		/// <summary>
		/// For Custom connections the command quota is checked before ImportFilesAndGetNewCommand
		/// runs. The returned id comes from the stored command.
		/// </summary>
		public string ImportCustomCommand(ResourceCommandImportData input)
		{
			using (var vconnectRepository = _vconnectRepositoryFactory.Create())
			{
				if (input.ConnectionType == ConnectionTypeEnum.Custom)
				{
					VConnectLicenseManager.CheckXaaSConnectionCommandCountQuota(vconnectRepository.GetEnabledCommandsCount(input.ConnectionType) + 1);
				}
				var newCommand = ResourceCommandImporter.ImportFilesAndGetNewCommand(input);
				var cmd = vconnectRepository.AddCustomCommand(newCommand);
				return String.Format("The command \"{0}\" has been imported with Id {1}.", newCommand.DisplayName, cmd.CommandId);
			}
		}

		public ResourceCommandExportData ExportCustomCommandForZip(int commandId)
		{
			using (var vconnectRepository = _vconnectRepositoryFactory.Create())
			{
				// A missing id is reported with its number rather than returning null to the
				// caller.
				var command = vconnectRepository.GetResourceCommand(commandId);
				if (command == null)
				{
					throw new SelbeLixOpError(String.Format("Unable to retrieve command with id {0}", commandId));
				}
				var exportData = ResourceCommandExporter.ExportCommandForZip(command);
				return exportData;
			}
		}

		/// <summary>
		/// Every stored connection gets an entry. Only VCenter, SpfVmCloud, Azure and OpenStack
		/// read their network names; other types, and connections without networks, get an empty
		/// list.
		/// </summary>
		public List<ConnectionNetworks> GetAllConnectionNetworks()
		{
			using (var vconnectRepository = _vconnectRepositoryFactory.Create())
			{
				List<ConnectionNetworks> result = new List<ConnectionNetworks>();

				var connections = vconnectRepository.GetPlatformConnections().ToList();
				foreach (IConnectionData connection in connections)
				{
					var networks = new List<string>();
					switch (connection.ConnectionType)
					{
						case ConnectionTypeEnum.VCenter:
							{
								var connectionInfo = new VSphereConnectionInfoOut(new VSphereConnectionInfo(connection));
								if (connectionInfo.Networks != null)
								{
									networks = connectionInfo.Networks.Select(x => x.NetworkName).ToList();
								}
								break;
							}
						case ConnectionTypeEnum.SpfVmCloud:
							{
								var connectionInfo = new SpfVmCloudConnectionOut(connection);
								if (connectionInfo.Networks != null)
								{
									networks = connectionInfo.Networks.Select(x => x.Name).ToList();
								}
								break;
							}
						case ConnectionTypeEnum.Azure:
							{
								var connectionInfo = new AzureConnectionOut(connection);
								if (connectionInfo.Networks != null)
								{
									networks = connectionInfo.Networks.Select(x => x.Name).ToList();
								}
								break;
							}
						case ConnectionTypeEnum.OpenStack:
							{
								var connectionInfo = new OpenStackConnectionOut(connection);
								if (connectionInfo.Networks != null)
								{
									networks = connectionInfo.Networks.Select(x => x.NetworkName).ToList();
								}
								break;
							}
					}
					result.Add(new ConnectionNetworks()
					{
						ConnectionId = connection.ConnectionId,
						Networks = networks
					});
				}
				return result;
			}
		}
    }
}
