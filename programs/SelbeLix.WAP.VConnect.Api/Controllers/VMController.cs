/*
 * Exposes one HTTP GET action that lists compute instances by handing this controller's lazily
 * built repository factory to VirtualMachinesService and returning its result unchanged.
 */
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Http.Description;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Common;
using Microsoft.Rest.Azure;
using SelbeLix.WAP.Common;
using System.Data.Entity;
using Microsoft.Azure.Management.Compute.Models;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.DataContracts;
using ApiDataContracts = SelbeLix.WAP.VConnect.ApiClient.DataContracts;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public class VMController : VConnectCommonController
    {
        public VMController()
        {
        }

        #region Azure/Vm
        /// <summary>
        /// Lists compute instances through VirtualMachinesService using this controller's
        /// repository factory. The false argument matches the one passed to ProductLicenseService.
        /// </summary>
        [HttpGet]
        public List<ComputeInstanceOut> GetComputeInstances()
        {
            // A new VirtualMachinesService is built on every call, while the repository factory it
            // receives is created once and then cached on this controller instance.
            return new VirtualMachinesService(this.RepositoryFactory, false).GetComputeInstances();
        }
        #endregion
    }
}
