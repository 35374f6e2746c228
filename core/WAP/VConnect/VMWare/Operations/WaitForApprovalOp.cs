/*
 * Opens a repository from the factory passed to the base class and returns an Error result with a
 * not-complete message from Execute. If an exception is caught, the step's description, that
 * repository and the exception text are passed to FinishCreateVMOp.OnError, which builds the
 * returned result.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using SelbeLix.WAP.Common.VConnect;
using SelbeLix.WAP.VConnect.Common.Operations;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.Operations.Common;
using SelbeLix.VMware.VimClient.Common;
using Vim25Service;
using System.Management.Automation;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Newtonsoft.Json;

namespace SelbeLix.WAP.VConnect.VMWare.Operations
{
    public class WaitForApprovalOp : AbstractVCenterOperation
    {
        public WaitForApprovalOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
        {

        }

        public override String OpDescription
        {
            // The step's description text comes from the AddVmOp wait-for-approval resource entry.
            get { return Resource.AddVmOp_WaitForApproval; }
        }

        public int VMConfigDataId { get; set; }
        public string SubscriptionId { get; set; }

        public override OperationResult Execute()
        { 
            // The repository lasts only for this call; the using block disposes of it after either
            // return, including the error path that passes it to OnError.
            using (IVConnectOpsProviderRepository repositoryInstance = RepositoryFactory.Create())
            {
                IVMConfigData vconfigData = null;
                try
                {
                    // A normal run returns Error status with the not-complete text and loads no
                    // config data first.
                    return OperationResult.Get(OperationResultStatus.Error, Resource.WaitForApprovalOp_NotComplete, null);
                }
                catch (Exception ex)
                {
                    // The details are the resource prefix followed directly by the exception
                    // message; the full ex.ToString() goes to OnError as a separate argument.
                    string details = Resource.WaitForApprovalOp_WaitFailure + ex.Message;
                    // vconfigData is still null here, so OnError receives no config record.
                    return FinishCreateVMOp.OnError(
                                OpDescription,
                                repositoryInstance,
                                vconfigData,
                                details,
                                ex.ToString());
                }
            
            }
        }

        public override OperationResult GetAsyncResult(string asyncState)
        {
            throw new NotImplementedException();
        }
    }
}
