/*
 * Declares the admin-side virtual machine operations, each taking one input object or grid query
 * rather than a subscription id or repository.
 */
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Management.Models;

namespace SelbeLix.WAP.VConnect.Common
{
    public interface IAdminVirtualMachineManager
    {
        void DeleteVirtualMachine(DeleteVMConfigInput input);
        
        string DownloadRDP(DownloadRDPInput input);

        CustomCommandResultOut ExecuteVMCustomCommand(VMCustomCommandInput input);

        /// <summary>
        /// Lists VMs for the host given by id; gridOptions defaults to null.
        /// </summary>
        System.Collections.Generic.List<VMInfoOut> GetHostVirtualMachines(int id, Query gridOptions = null);        

        UpdateVMOptions GetUpdateVMOptions();
        
        QueryResult<VMInfoOut> GetVirtualMachines(Query gridOptions, string vmNameFilter, string userAccountFilter, string businessUnitFilter);        
        
        void ResetVirtualMachineState(DeleteVMConfigInput input);
        
        /// <summary>
        /// UpdateVMConfig and VMPowerOperation return tasks, so callers await them; the other
        /// members are synchronous.
        /// </summary>
        Task<VMConfigDataInfo> UpdateVMConfig(UpdateVMConfigInput input);
        
        Task<VMOperationResultOut> VMPowerOperation(VMOperationInput vmOperationInput);
    }
}
