/*
 * Deletes a VM on a vSphere host through SimpleClient and records the outcome on its VM config.
 * Delete first marks the VM Deleting, then tries to power it off, then deletes the entity by VM
 * name. On success it marks the VM Deleted and returns its CPU and memory to the connection. If
 * the entity is not found, the VM is still marked Deleted. Any other error sets Error status with
 * an ops email.
 */
using System;
using System.Threading;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Service;
using SimpleClient;

namespace SelbeLix.WAP.VConnect.Api.Engine.VMProvision
{
    public class DeleteVMSimpleClient
    {
        public void Delete(VConnectDataContext context,IVMConfigData v, VSphereConnectionData hc)
        {
            string statusMessage;
            var sc = new SimpleClient.SimpleClient(hc.HostServerUrl, hc.UserName, hc.Password, hc.IsNotDisableSSO, hc.IsNotIgnoreCert);
           
            
            VMProvisionExtensions.UpdateStatus(v, context, "", ResourceConfigOperationStatus.Deleting);
            // Saved at once, so the Deleting status stays stored even if a later step throws.
            context.SaveChanges();

         
            //step 1: Power off VM if isn't already in the 'off' state

            try
            {
                // Power-off failures, thrown or returned, are ignored and deletion goes ahead. The
                // two-second pause follows only a successful power-off.
                var powerOffResult = sc.DoPowerOps(v.VMName, new Uri(hc.HostServerUrl).Host, "off");
                if (powerOffResult.IsSuccess)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(2));
                }
            }
            catch (Exception)
            {

            }


            //step 2 Delete the VM
            string de = "";
            if (sc.DeleteManagedEntity(v.VMName, ref de))
            {
                statusMessage = $"Successfully deleted VM";
                VMProvisionExtensions.UpdateStatus(v, context, statusMessage, ResourceConfigOperationStatus.Completed, ResourceConfigState.Deleted);
                var ci = context.ComputeInstances.Find(v.ComputeInstanceId);
                // Capacity comes back at 1000 MHz per core. For example, 4 cores and 8192 MB add
                // 4000 MHz and 8192 MB. Find must return a row here, or ci is null.
                hc.AvailableCPUMHz += ci.CPUCores*1000;
                hc.AvailableMemoryMB += ci.MemoryMB;

                VirtualMachinesService.UpdateLastRawUsage(context, v.Id, DateTime.UtcNow);

                context.SaveChanges();
                return;
            }
            // This path adds no capacity back and makes no SaveChanges call of its own.
            if (de != null && de.StartsWith("Unable to find a managed entity"))
            {
                statusMessage = $"Tried deleting a non-successfully created VM and failed. Optimistically marking the state as Deleted in DB. Message: {de}";
                VMProvisionExtensions.UpdateStatus(v, context, statusMessage, ResourceConfigOperationStatus.Completed, ResourceConfigState.Deleted, emailOps: true);
                return;
            }
            statusMessage = $"Error deleting VM entity: {de}";
            VMProvisionExtensions.UpdateStatus(v, context, statusMessage, ResourceConfigOperationStatus.Error, emailOps: true);
        }
    }
}
