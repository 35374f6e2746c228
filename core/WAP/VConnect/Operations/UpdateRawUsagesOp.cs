/*
 * Wraps a raw-usage update for a VM's disk operations as an operation. Execute opens a repository
 * from the factory and loads the VM config for SubscriptionId and VMConfigId. It hands that
 * config, CustomCommandId and CommandParams to RawUsageHelper, then turns the outcome into an
 * OperationResult. The properties it reads should be set before Execute runs.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Common.Service.RestoreVM;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System;

namespace SelbeLix.WAP.VConnect.Operations
{
    /// <summary>
    /// Runs after a VM's disk snapshots are created. Execute uses SubscriptionId, VMConfigId,
    /// CustomCommandId and CommandParams.
    /// </summary>
    public class UpdateRawUsagesOp : VConnectOperation
    {
        #region Constructor
        /// <summary>
        /// Only forwards the repository factory and input parameters to the base class; no property
        /// is filled here.
        /// </summary>
        public UpdateRawUsagesOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
        }
        #endregion

        #region Properties
        public string OpDescription
        {
            get
            {
                return "Update RowUsage after Sanpshots are created";
            }
        }

        private string subscriptionId;

        public string SubscriptionId
        {
            get { return subscriptionId; }
            set { subscriptionId = value; }
        }

        private int platformConnectionId;

        public int PlatformConnectionId
        {
            get { return platformConnectionId; }
            set { platformConnectionId = value; }
        }

        private ConnectionTypeEnum connectionType;

        public ConnectionTypeEnum ConnectionType
        {
            get { return connectionType; }
            set { connectionType = value; }
        }

        private int vmConfigDataId;

        public int VMConfigId
        {
            get { return vmConfigDataId; }
            set { vmConfigDataId = value; }
        }

        private int customCommandId;

        public int CustomCommandId
        {
            get { return customCommandId; }
            set { customCommandId = value; }
        }

        private ParameterValues commandParams;

        public ParameterValues CommandParams
        {
            get { return commandParams; }
            set { commandParams = value; }
        }

        #endregion

        #region Public methods
        public override OperationResult Execute()
        {
            try
            {

                // The using block disposes the repository when the helper returns or throws, so it
                // is released before the catch builds its result.
                using (var repository = this.RepositoryFactory.Create())
                {
                    IVMConfigData data = repository.GetVMConfig(SubscriptionId, VMConfigId);
                    // The cast requires the created repository to also implement the data-contract
                    // IVConnectRepository; if it does not, the InvalidCastException lands in the
                    // catch below.
                    RawUsageHelper.UpdateRawUsageForDiskOperations((DataContracts.IVConnectRepository)repository, data, CustomCommandId, CommandParams);
                }
                return OperationResult.GetSuccess("UpdateRawUsage success", null);
            }
            catch (System.Exception exc)
            {
                // Any exception, from the lookup, the cast or the helper, becomes a
                // completed-with-error result with the short message and the full exception text,
                // so Execute itself does not throw.
                return OperationResult.GetCompletedWithError("UpdateRawUsage failed with an exception: " + exc.Message, exc.ToString(), null);
            }
        }

        #endregion
    }
}
