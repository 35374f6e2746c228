/*
 * Runs a vSphere snapshot removal as a long-running job, either for one named snapshot or for all
 * snapshots of a VM. The constructor that is called picks the mode. Execute then calls the
 * matching VSphereClient method. On failure it flags the call log with the result message and
 * throws. On success it reports the job as succeeded and then clears the call log's failure flag.
 */
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Snapshots;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using System;
using SimpleClient;

namespace SelbeLix.WAP.VConnect.Api.Service
{
	internal class RemoveSnapshotLongRunningJob : LongRunningJobBase
	{
		/// <summary>
		/// Static, so every instance shares it, and each constructor replaces it with a fresh
		/// repository from its own factory.
		/// </summary>
		private static IVConnectRepository repository;
		private readonly SnapshotInput _snapshot;
		private readonly VMOperationInput _vmOperationInput;
		private readonly VSphereClient _vSphereClient;
		private readonly IVMConfigData _vmData;
		private readonly bool _removeChildren;
		private readonly bool _consolidate;
		private readonly bool _removeAll;
		private readonly ICallLogData _calllog;
		/// <summary>
		/// Created once when the type is first used, then shared by every job's Execute through a
		/// new CallLogsRepository per run.
		/// </summary>
		private static readonly VConnectDataContext dbContext = (VConnectDataContext)ConfigSettingDataStore.Data.Default.GetDataContext();
		/// <summary>
		/// Single-snapshot mode: Execute uses the snapshot's name and id together with the
		/// removeChildren and consolidate flags.
		/// </summary>
		public RemoveSnapshotLongRunningJob(IVConnectRepositoryFactory repositoryFactory, string id, SnapshotInput snapshot, IVMConfigData vmData, VSphereClient vSphereClient, bool removeChildren, bool consolidate, ICallLogData calllog)
			: base(repositoryFactory, id, id)
		{
			this._snapshot = snapshot;
			this._vmData = vmData;
			this._vSphereClient = vSphereClient;
			this._removeChildren = removeChildren;
			this._consolidate = consolidate;
			this._removeAll = false;
			this._calllog = calllog;
			RemoveSnapshotLongRunningJob.repository = this._repositoryFactory.Create();
		}
		/// <summary>
		/// Remove-all mode: _snapshot stays null and _removeChildren stays false, and Execute reads
		/// neither of them when _removeAll is true.
		/// </summary>
		public RemoveSnapshotLongRunningJob(IVConnectRepositoryFactory repositoryFactory, string id, VMOperationInput vmOperationInput, IVMConfigData vmData, VSphereClient vSphereClient, bool consolidate,ICallLogData calllog)
			: base(repositoryFactory, id, id)
		{
			this._vmOperationInput = vmOperationInput;
			this._vmData = vmData;
			this._vSphereClient = vSphereClient;
			this._consolidate = consolidate;
			this._removeAll = true;
			this._calllog = calllog;
			RemoveSnapshotLongRunningJob.repository = this._repositoryFactory.Create();
		}
		protected override void Execute()
		{
			CallLogsRepository logsRepository = new CallLogsRepository(dbContext);
			if (!this._removeAll)
			{
				SimpleClient.Providers.VSphereClientResult result = this._vSphereClient.RemoveSnapshot(this._vmData.VMName, this._snapshot.SnapshotName, this._snapshot.SnapshotId, this._removeChildren, this._consolidate, this._vmData.UniqueId);
				// The call log is updated before the throw, because the throw ends Execute and
				// nothing after it would record the failure.
				if(!result.IsSuccess)
				{
					logsRepository.UpdateCallLog(_calllog.TrackingId, true, result.Message);
					throw new Exception(result.Message);
				}
				// The job is marked succeeded before the call log is updated with a false flag and
				// no message.
				LongRunningJobBase.LongRunningJobs.JobSucceeded(this.JobId, "Snapshot " + this._snapshot.SnapshotName + " deleted successfully", null);
				logsRepository.UpdateCallLog(_calllog.TrackingId, false, null);
			}
			else
			{
				// Only the VM name, the consolidate flag and the VM's unique id are passed,
				// because all snapshots of that VM are removed.
				SimpleClient.Providers.VSphereClientResult result = this._vSphereClient.RemoveAllSnapshot(this._vmData.VMName, this._consolidate, this._vmData.UniqueId);
				if (!result.IsSuccess)
				{
					logsRepository.UpdateCallLog(_calllog.TrackingId, true, result.Message);
					throw new Exception(result.Message);
				}
				LongRunningJobBase.LongRunningJobs.JobSucceeded(this.JobId, "Snapshot(s) deleted successfully", null);
				logsRepository.UpdateCallLog(_calllog.TrackingId, false, null);
			}
		}
	}
}
