/*
 * Provides controller helpers for admin and tenant VM work. A VM power request loads the VM
 * configuration for the subscription, checks the product feature license for that configuration's
 * connection type, and, for non-admin callers, checks operation permission and resource group
 * access. It then hands the request to the tenant VM manager built from that configuration.
 * Workflow operations arrive as a JSON property bag that is deserialized according to the
 * operation enum and run as a config update or a custom command.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using SelbeLix.License;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.License;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.DataContracts.WorkFlowOperations;
using Newtonsoft.Json;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public abstract partial class AdminTenantCommonController : VConnectCommonController
    {
        protected async Task<VMOperationResultOut> BaseVMPowerOperation(string subscriptionId, VMOperationInput input)
        {
            using (var repo = GetDataContext())
            {
                var config = repo.GetVMConfig(subscriptionId, input.VMConfigId);
                // The license check runs for admins as well, and before the permission checks that
                // apply only to non-admin callers.
                VConnectLicenseManager.CheckFeatureLicenseViolations(VConnectConstants.ProductFeatures[config.ConnectionType]);
                if (!IsAdmin)
                {
                    SubscriptionPermissionsHelper.CheckOperationPermission(repo, subscriptionId, ResourceStringDecoder.GetString(690802924));
                    CheckIfUserHasAccess(repo, subscriptionId, config.ResourceGroupId);
                }
                // The await sits inside the using block, so the data context stays open until the
                // power operation completes.
                return await GetTenantVMManager(config).VMPowerOperation(subscriptionId, CurrentUserName, input);
            }
        }
        private async Task<string> Get()
		{
			string result = string.Empty;
			LicenseTextOut licenseTextInput = new LicenseTextOut();
			ProductLicenseInput license = VConnectLicenseManager.GetLicenseInfo();
			HttpClient client = new HttpClient();
			// The license is serialized to text and wrapped in LicenseTextOut, then posted as
			// JSON.
			licenseTextInput.LicenseText = Lutil.ConvertToString<ProductLicenseInput>(license, true);
			HttpResponseMessage msg = await client.PostAsJsonAsync(ResourceStringDecoder.GetString(690802769), licenseTextInput);
			// A non-success status throws here, so the method either throws or returns the
			// response body read as a string.
			msg.EnsureSuccessStatusCode();
			if (msg.IsSuccessStatusCode)
			{
				string licenseInfo = await msg.Content.ReadAsAsync<string>();
				result = licenseInfo;
			}
			return result;
		}

        /// <summary>
        /// Execute Workflow Operation
        /// </summary>
        /// <param name="operationsEnum">Workflow Operation</param>
        /// <param name="propBag">Serialized Operation Input</param>
        /// <returns>Custom Command Result Out</returns>
        protected async Task<CustomCommandResultOut> ExecuteWorkflowOperation(WorkFlowOperationsEnum operationsEnum, string propBag)
        {
            CustomCommandResultOut result = new CustomCommandResultOut();
            // Update VMConfig Service
            if (operationsEnum == WorkFlowOperationsEnum.UpdateVMConfig)
            {
                var updateVMConfigInput = JsonConvert.DeserializeObject<UpdateVMConfigInput>(propBag);
                // Update failures become an unsuccessful result with a message instead of an
                // exception; a bad property bag still throws during deserialization above, outside
                // this try.
                try
                {
                    await UpdateVMConfig(updateVMConfigInput.SubscriptionId, updateVMConfigInput);
                    result.IsSuccess = true;
                    result.Message = ResourceStringDecoder.GetString(690803132);
                }
                catch
                {
                    result.IsSuccess = false;
                    result.Message = ResourceStringDecoder.GetString(690802793);
                }
            }
            else if (operationsEnum == WorkFlowOperationsEnum.VMCustomCommand)
            {
                VMCustomCommandInput vmCustomCommandInput = JsonConvert.DeserializeObject<VMCustomCommandInput>(propBag);
                result = BaseExecuteVMCustomCommand(vmCustomCommandInput.SubscriptionId, vmCustomCommandInput);
            }
            // For any other operation value, the new result is returned with none of its fields
            // set.
            return result;
        }

    }
}
