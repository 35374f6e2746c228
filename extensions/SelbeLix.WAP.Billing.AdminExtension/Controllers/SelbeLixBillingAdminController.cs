/*
 * Serves the admin portal extension's AJAX, download and postback endpoints for usage billing.
 * Most actions pass their arguments to the billing API client from ClientFactory and wrap the
 * reply as JSON, a file or a Razor view. This controller checks one piece of state itself: whether
 * the resource provider is registered. GetBillingRPEndpointModel asks the admin management client
 * for the provider and turns a not-found reply into an unregistered placeholder model. The
 * settings, wizard and database-settings actions branch on that flag before calling the billing
 * API. Settings wizards are assembled here, and each step's HTML is rendered on the server through
 * RenderPartialViewToString before the model is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using SelbeLix.WAP.Billing.Extensions.Admin.Models;
using Microsoft.Azure.Portal.Controllers;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.Common;
using SelbeLix.WAP.Billing.Common.License;
using Microsoft.WindowsAzure.Management.Models;
using SelbeLix.WAP.Billing.Common.DataContracts.DynamicUI;
using Microsoft.Azure.Portal;
using Microsoft.WindowsAzure.Server.AdminManagement;
using System.Net;
using Microsoft.WindowsAzure.Server.Management;
using SelbeLix.WAP.Billing.AdminExtension.Controllers;
using SelbeLix.WAP.Billing.Extensions.Admin.Controllers;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.Csp.Common.Api;
using System.Diagnostics;
using SelbeLix.Csp.Common.Models;
using System.IO;
using SelbeLix.WAP.Billing.AdminExtension.Models;
using SelbeLix.WAP.Billing.ApiClient;
using Microsoft.WindowsAzure.Server.AdminManagement.Models;
using System.Threading.Tasks;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.Billing.WAP.Services;

using System.Web.Script.Serialization;
using SelbeLix.WAP.Billing.Common.Alerts;
using System.Collections.Specialized;
using System.Text;
using SelbeLix.WAP.Billing.Common.Agent.ErrorCodes;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.ApiClient.OperationsData;
using SelbeLix.Csp.Common.Entities;
using System.Reflection;
using SelbeLix.WAP.Billing.Common.Billing;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.License;
using Newtonsoft.Json;
using DeploymentInfoOut = SelbeLix.WAP.VConnect.DataContracts.DeploymentInfoOut;

namespace SelbeLix.WAP.Billing.AdminExtension.Controllers
{
    /// <summary>
    /// Actions reject plain HTTP requests and their responses are not output-cached. Exceptions
    /// that an action does not catch itself are left to the PortalExceptionHandler attribute.
    /// </summary>
    [RequireHttps]
    [OutputCache(Location = System.Web.UI.OutputCacheLocation.None)]
    [PortalExceptionHandler]
    public sealed class SelbeLixBillingAdminController : ExtensionController
    {
        /// <summary>
        /// Settings id whose wizard is always built locally instead of fetched from the billing
        /// API, and which gets the register-provider step placed first.
        /// </summary>
        private const string RPRegistrationSettingId = "RPRegistration";
        /// <summary>
        /// Settings id that also gets the register-provider step placed first, although its
        /// remaining steps come from the billing API once the provider is registered.
        /// </summary>
        private const string QuickSetupWizardSettingId = "QuickSetupWizard";

        /// <summary>
        /// Group name that routes the definition, entity and save actions to the locally built
        /// endpoint model instead of the billing API. It also becomes the SettingsGroupName of the
        /// register step.
        /// </summary>
        private static readonly string ResourceProviderSettingsGroup = "ResourceProvider";

        /// <summary>
        /// If the call succeeds, the raw list goes to JsonDataSet. If it throws for any reason, the
        /// exception is swallowed and an empty QueryResult with both counts at zero is returned
        /// instead, so the grid renders empty rather than showing an error.
        /// </summary>
        [HttpPost]        
        public async Task<JsonResult> GetSubscriptionPropertiesWithExclusiveCredits(string subscriptionId)
        {
            try
            {
                List<SubscriptionPropertiesOut> props = await ClientFactory.SelbeLixBillingClient.GetSubscriptionPropertiesWithExclusiveCredits(subscriptionId);
                return JsonDataSet(props);
            }
            catch (Exception ex)
            {
                return JsonDataSet(new QueryResult<SubscriptionPropertiesOut>
                {
                    filteredTotalCount = 0,
                    totalCount = 0,
                    items = new List<SubscriptionPropertiesOut>()
                });
            }
        }

        /// <summary>
        /// Like the other mutating actions below, the null check throws before any remote call is
        /// made. "Success" is returned only after the awaited client call finishes; client
        /// exceptions propagate to the portal handler.
        /// </summary>
        [HttpPost]        
        public async Task<JsonResult> AddExclusiveSubscriptionCredits(ExclusiveSubscriptionCreditsIn creditsIn)
        {
            Requires.Argument("creditsIn", creditsIn).NotNull();

            await ClientFactory.SelbeLixBillingClient.AddExclusiveSubscriptionCredits(creditsIn);
            return Json("Success");
        }

        [HttpPost]        
        public async Task<JsonResult> DeleteExclusiveSubscriptionCredits(ExclusiveSubscriptionCreditsIn creditsIn)
        {
            Requires.Argument("creditsIn", creditsIn).NotNull();

            await ClientFactory.SelbeLixBillingClient.DeleteExclusiveSubscriptionCredits(creditsIn);
            return Json("Success");
        }

        [HttpPost]        
        public async Task<JsonResult> DeleteSubscriptionProperty(SubscriptionPropertiesOut subProps)
        {
            Requires.Argument("subProps", subProps).NotNull();

            await ClientFactory.SelbeLixBillingClient.DeleteSubscriptionProperty(subProps);
            return Json("Success");
        }

        [HttpPost]        
        public async Task<JsonResult> UpdateExclusiveSubscriptionCredits(ExclusiveSubscriptionCreditsIn creditsIn)
        {
            Requires.Argument("creditsIn", creditsIn).NotNull();

            await ClientFactory.SelbeLixBillingClient.UpdateExclusiveSubscriptionCredits(creditsIn);
            return Json("Success");
        }

        /// <summary>
        /// A failure in the client call becomes an empty mapping list, so the mapping grid loads
        /// with no rows instead of failing.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> GetAllProfileMappings()
        {
            try
            {
                List<BasePricingProfileMappingDataOut> mappings = await ClientFactory.SelbeLixBillingClient.GetAllProfileMappings();

                return JsonDataSet(mappings);
            }
            catch (Exception ex)
            {
                return JsonDataSet(new List<BasePricingProfileMappingDataOut>());
            }
        }

        [HttpPost]
        public async Task<JsonResult> GetBaseProfilesForId(int id)
        {
            Requires.Argument("id", id).NotNull();

            await ClientFactory.SelbeLixBillingClient.GetBaseProfilesForId(id);
            return Json("Success");
        }

        [HttpPost]        
        public async Task<JsonResult> SetBaseProfile(BasePricingProfileMappingDataIn profileMapIn)
        {
            // The whole mapping object is forwarded. Which profile gets mapped to what is decided
            // by the billing API from the mapping's contents.
            Requires.Argument("profileMapIn", profileMapIn).NotNull();

            await ClientFactory.SelbeLixBillingClient.SetBaseProfile(profileMapIn);
            return Json("Success");
        }

        [HttpPost]        
        public async Task<JsonResult> RemoveBaseProfile(BasePricingProfileMappingDataIn profileMapIn)
        {
            Requires.Argument("profileMapIn", profileMapIn).NotNull();

            await ClientFactory.SelbeLixBillingClient.RemoveBaseProfile(profileMapIn);
            return Json("Success");
        }

        [HttpPost]
        public async Task<JsonResult> GetTopDiskUsedVM(BillingCyclePeriodInput billingCycle)
        {
            // The billing-cycle period is passed through unchanged, and the result is returned in
            // the grid-friendly JsonDataSet shape.
            var usage = await ClientFactory.SelbeLixBillingClient.GetTopDiskUsedVM(billingCycle);
            return JsonDataSet(usage);
        }

        /// <summary>
        /// The provider, resource and service-type strings are forwarded as filters exactly as
        /// received, with no validation or defaulting here.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> GetTopUsageByResourceType(BillingCyclePeriodInput billingCycle, string providerName,
            string resourceName, string serviceType)
        {
            var usage = await ClientFactory.SelbeLixBillingClient
                .GetTopUsageByResourceType(billingCycle, providerName, resourceName, serviceType);
            return JsonDataSet(usage);
        }

        [HttpPost]
        public async Task<JsonResult> GetTopNicUsage(BillingCyclePeriodInput billingCycle)
        {
            var usage = await ClientFactory.SelbeLixBillingClient.GetTopNicUsage(billingCycle);
            return JsonDataSet(usage);
        }

        /// <summary>
        /// Like the provider and metered-resource name lists next to it, this list is returned with
        /// plain Json rather than the JsonDataSet wrapper used by the grid actions.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> GetServiceTypeList(string providerName)
        {
            var stlist = await ClientFactory.SelbeLixBillingClient.GetServiceTypeList(providerName);
            return Json(stlist);
        }

        [HttpPost]
        public async Task<JsonResult> GetProviderNameList()
        {
            var pnlist = await ClientFactory.SelbeLixBillingClient.GetProviderNameList();
            return Json(pnlist);
        }

        [HttpPost]
        public async Task<JsonResult> GetMeteredResourceNameList(string providerName, string serviceName)
        {
            var mrlist = await ClientFactory.SelbeLixBillingClient.GetMeteredResourceNameList(providerName, serviceName);
            return Json(mrlist);
        }



        [HttpPost]
        public async Task<JsonResult> GetDashboardData()
        {
            // Returns the aggregate dashboard object as plain JSON. Nothing is caught, so a
            // failing billing service surfaces through the exception handler.
            DashboardDataOut obj = await ClientFactory.SelbeLixBillingClient.GetDashboardData();
            return Json(obj);
        }

        [HttpPost]
        public async Task<JsonResult> GetResourcesSummary(BillingCyclePeriodInput billingCycle, bool isMonth)
        {
            ResourceSummary obj = await ClientFactory.SelbeLixBillingClient.GetResourcesSummary(billingCycle,isMonth);
            return Json(obj);
        }

        [HttpPost]
        public async Task<JsonResult> GetUsersSummary(BillingCyclePeriodInput billingCycle)
        {
            UserResourcesStatistics obj = await ClientFactory.SelbeLixBillingClient.GetUsersSummary(billingCycle);
            return Json(obj);
        }

        [HttpPost]
        public async Task<JsonResult> GetDashboardDailyCostSummary()
        {
            List<DailyCostSummaryOut> dcs = await ClientFactory.SelbeLixBillingClient.GetDashboardDailyCostSummary();
            return Json(dcs);
        }

        [HttpPost]
        public async Task<JsonResult> GetSubscriptionSummaryForMonth(BillingCyclePeriodInput billingCycle)
        {
            List<SubscriptionInfo> infos = await ClientFactory.SelbeLixBillingClient.GetSubscriptionSummaryForMonth(billingCycle);
            return Json(infos);
        }

        [HttpPost]
        public async Task<JsonResult> GetAddOnSummaryForMonth(BillingCyclePeriodInput billingCycle)
        {
            List<AddOnSummaryOut> infos = await ClientFactory.SelbeLixBillingClient.GetAddOnSummaryForMonth(billingCycle);
            return Json(infos);
        }

        /// <summary>
        /// Duration 0 together with the class-level cache setting makes every download fetch fresh
        /// content. The application/binary type makes the browser save the bytes under the file
        /// name the server supplies.
        /// </summary>
        [HttpGet]
        [OutputCache(Duration = 0)]
        public async Task<FileContentResult> DownloadSubscriptionSummaryForMonth(int year, int month)
        {
            var fileContent = await ClientFactory.SelbeLixBillingClient.DownloadSubscriptionSummaryForMonth(year, month);            
            return File(fileContent.Data, "application/binary", fileContent.FileName);
        }


        [HttpGet]
        [OutputCache(Duration = 0)]
        public async Task<FileContentResult> DownloadAddOnMonthlySummaryAsCsv(int year, int month)
        {
            var fileContent = await ClientFactory.SelbeLixBillingClient.DownloadAddOnMonthlySummaryAsCsv(year, month);            
            return File(fileContent.Data, "application/binary", fileContent.FileName);
        }

        /// <summary>
        /// Builds a complete settings wizard, including rendered HTML per step, in a fixed order.
        /// First, fetch or create the settings. Second, optionally insert the register step at the
        /// front. Third, append the completion step. Fourth, render every step. Fifth, store the
        /// wizard again.
        /// </summary>
        [HttpPost]
        [ActionName("GetDynamicSettingsUI")]
        public async Task<JsonResult> GetDynamicSettingsUI(string settingsId)
        {            
            SettingsUpdateOut settingsModel;
            // The registration state must be known before choosing the source of the settings,
            // because the billing API is only queried once the provider is registered.
            var rpEP = await GetBillingRPEndpointModel();

            // When the provider is unregistered, or the registration wizard is requested, an empty
            // local wizard is used instead of calling the billing API. Example: an unregistered
            // provider with any other id ends up with only the completion step.
            if (!rpEP.IsRPRegistered || settingsId == RPRegistrationSettingId)
            {                
                settingsModel = GetNewSettings(settingsId);
            }
            else
            {
                settingsModel = await ClientFactory.SelbeLixBillingClient.GetDynamicUISettings(settingsId);
            }

            var wizard = settingsModel.GetWizard();

            // Only these two ids get the register step at index 0. For the registration id on an
            // empty wizard this yields exactly two steps: register, then completed.
            if (settingsId == QuickSetupWizardSettingId || settingsId == RPRegistrationSettingId)
            {
                WizardStep registerRPStep = await GetRegisterRPStep();
                wizard.Steps.Insert(0, registerRPStep);
            }

            // The completion step is always appended last, after any inserted register step and
            // any steps from the server.
            wizard.Steps.Add(GetCompletedWizardStep());

            // Writes the extended step list back into settingsModel before the step model is built
            // from settingsModel.
            settingsModel.SetWizard(wizard);


            IJSViewsWizardStepModel stepModel = new JSViewsWizardStepModel(settingsModel);
            // Each step is rendered with StepIndex pointing at it, so the shared template renders
            // that step. Example: quick setup with three server steps has five steps, indices 0 to
            // 4. Index 0 is register and index 4 is completed.
            for (int i = 0; i < wizard.Steps.Count; i++)
            {
                stepModel.StepIndex = i;

                string stepHtml = RenderPartialViewToString("JSViews/_WizardStepTemplate", stepModel);
                wizard.Steps[i].HtmlTemplate = stepHtml;
            }

            // Stores the wizard again so the HtmlTemplate values filled in by the loop are part of
            // the returned model.
            settingsModel.SetWizard(wizard);

            return Json(settingsModel);
        }

        /// <summary>
        /// Builds the register-provider step. Its fields come from the first step of the UI
        /// definition generated from BillingRPEndpointModel. Its entity JSON is the current
        /// endpoint model, or the unregistered placeholder, so the form opens prefilled.
        /// IsCompleted mirrors whether the provider is registered.
        /// </summary>
        private async Task<WizardStep> GetRegisterRPStep()
        {
            var rpUIDefn = GetRPSettingsGroupOut(ResourceProviderSettingsGroup, "wizard");
            var step = rpUIDefn.GetUIDefinition().Steps[0];
            // This queries the management service again, separately from the lookup already made
            // by GetDynamicSettingsUI.
            var rpEP = await GetBillingRPEndpointModel();
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(rpEP);

            var registerRPStep = new WizardStep
            {
                SettingsGroupName = ResourceProviderSettingsGroup,
                Name = "ResourceProvider",
                Header = "",
                SubHeader = "Register U&B Resource Provider",
                IsCompleted = rpEP.IsRPRegistered,
                Fields = step.Fields,
                EntityJson = json
            };
            return registerRPStep;
        }

        /// <summary>
        /// Returns settings with an empty step list. Because of that, the later insert and append
        /// in GetDynamicSettingsUI are the only steps the wizard will contain.
        /// </summary>
        private static SettingsUpdateOut GetNewSettings(string settingsId)
        {
            var result = new SettingsUpdateOut
            {
                SettingsId = settingsId
            };
            result.SetWizard(new GenericWizard { Steps = new List<WizardStep>() });
            return result;
        }

        /// <summary>
        /// A no-op step with no fields that is already marked completed. It is used as the final
        /// confirmation page of every wizard built by GetDynamicSettingsUI.
        /// </summary>
        private static WizardStep GetCompletedWizardStep()
        {
            return new WizardStep()
            {
                Name = "SetupCompleted",
                Header = "",
                SubHeader = "Setup completed successfully!",
                IsNoOp = true,
                IsCompleted = true,
                Fields = new List<StepField>()
            };
        }

        [HttpPost]
        [ActionName("GetSettingGroups")]
        public async Task<JsonResult> GetSettingGroups()
        {
            // Each group returned by the billing API gets its tab HTML rendered on the server
            // before the list is sent to the portal.
            List<SettingsGroupOut> outs = await ClientFactory.SelbeLixBillingClient.GetSettingGroups();
            foreach (SettingsGroupOut setting in outs)
            {
                SetUIHtml(setting, "tab");
            }
            return JsonDataSet(outs);
        }

        /// <summary>
        /// "tab" renders the whole group into Html. "wizard" renders each step of the group's
        /// wizard into that step's HtmlTemplate. Any other uiType value leaves the group unchanged.
        /// </summary>
        private void SetUIHtml(SettingsGroupOut settingsGroup, string uiType)
        {
            if (uiType == "tab")
            {
                string html = RenderPartialViewToString("JSViews/_SettingsTabTemplate", settingsGroup);
                settingsGroup.Html = html;
            }
            else if (uiType == "wizard")
            {
                IJSViewsWizardStepModel stepModel = new JSViewsWizardSettingsGroupStepModel(settingsGroup);
                var wizard = stepModel.Wizard;
                List<WizardStep> steps = wizard.Steps;
                // The same step-model instance is reused, and its StepIndex is moved before each
                // render so the template picks the matching step.
                for (int i = 0; i < steps.Count; i++)
                {
                    stepModel.StepIndex = i;

                    string stepHtml = RenderPartialViewToString("JSViews/_WizardStepTemplate", stepModel);
                    steps[i].HtmlTemplate = stepHtml;
                }
            }
        }

        [HttpPost]
        [ActionName("GetSettingsGroupUIDefn")]
        public async Task<JsonResult> GetSettingsGroupUIDefn(string groupName, string uiType)
        {
            SettingsGroupOut setting;
            // Only the provider group is built locally and given rendered HTML. Other groups get
            // their definition from the billing API with no HTML rendered here, and uiType is
            // ignored for them.
            if (groupName == ResourceProviderSettingsGroup)
            {
                setting = GetRPSettingsGroupOut(groupName, uiType);
                SetUIHtml(setting, uiType);
            }
            else
            {
                setting = new SettingsGroupOut { Name = groupName };
                setting.SetUIDefinition((await ClientFactory.SelbeLixBillingClient.GetSettingsGroupUIDefn(groupName)).Wizard);
            }

            return Json(setting);
        }

        /// <summary>
        /// Generates the UI definition by passing BillingRPEndpointModel to
        /// SettingsDynamicUIDefinitionCreator. Name is always the provider group constant, while
        /// groupName is passed only to the definition creator.
        /// </summary>
        private SettingsGroupOut GetRPSettingsGroupOut(string groupName, string uiType)
        {
            var rpUIDefn = new SettingsDynamicUIDefinitionCreator().GetUIDefn(groupName, typeof(BillingRPEndpointModel));
            var rpResult = new SettingsGroupOut
            {
                Name = ResourceProviderSettingsGroup,
                Description = "Resource Provider"
            };
            rpResult.SetUIDefinition(rpUIDefn.Wizard);
            return rpResult;
        }

        /// <summary>
        /// Returns the group's entity as JSON text. Content is used because the value is already a
        /// JSON string, and Json() would encode it again as a quoted string literal.
        /// </summary>
        [HttpPost]
        [ActionName("GetSettingsGroupEntity")]
        public async Task<ContentResult> GetSettingsGroupEntity(string groupName)
        {
            string json;
            if (groupName == ResourceProviderSettingsGroup)
            {
                // For the provider group, the entity is the live endpoint model, or the
                // unregistered placeholder when the management service reports not-found.
                json = Newtonsoft.Json.JsonConvert.SerializeObject(await GetBillingRPEndpointModel());
            }
            else
            {
                json = await ClientFactory.SelbeLixBillingClient.GetSettingsGroupEntity(groupName);
            }

            return Content(json, "application/json", System.Text.Encoding.UTF8);
        }

        [HttpPost]
        [ActionName("SaveSettingsGroup")]
        public async Task<JsonResult> SaveSettingsGroup(SettingsGroupIn input)
        {
            // Saving the provider group means registering or updating the resource provider with
            // the submitted endpoint JSON. The response is then the registration result, or an
            // HTTP 400 on failure, instead of "success".
            if (input.GroupName == ResourceProviderSettingsGroup)
            {
                var ep = Newtonsoft.Json.JsonConvert.DeserializeObject<Models.BillingRPEndpointModel>(input.EntityJson);
                return await RegisterResourceProvider(ep);
            }
            else
            {
                // Other groups are saved by the billing API. Any exception it throws propagates,
                // so "success" is returned only when the save completes.
                await ClientFactory.SelbeLixBillingClient.SaveSettingsGroup(input);
            }

            return Json("success");
        }

        /// <summary>
        /// Renders a partial view into a string. When viewName is empty, the current action's name
        /// is used as the view name.
        /// </summary>
        string RenderPartialViewToString(string viewName, object model)
        {
            if (string.IsNullOrEmpty(viewName))
                viewName = ControllerContext.RouteData.GetRequiredString("action");

            // ViewData is shared controller state, so each call overwrites the model of the
            // previous one. The rendering loops therefore render one step at a time, changing the
            // model between calls.
            ViewData.Model = model;

            // The view writes into the StringWriter, and its accumulated text is returned once
            // Render completes.
            using (StringWriter sw = new StringWriter())
            {
                ViewEngineResult viewResult = ViewEngines.Engines.FindPartialView(ControllerContext, viewName);
                ViewContext viewContext = new ViewContext(ControllerContext, viewResult.View, ViewData, TempData, sw);
                viewResult.View.Render(viewContext, sw);

                return sw.GetStringBuilder().ToString();
            }
        }
        
        /// <summary>
        /// Reads the single uploaded file as bytes and forwards it. A missing file or one over 10
        /// MiB throws before the billing API is called. On success it returns a serialized string
        /// shaped { error, status, value }, the same shape ImportPricingProfile uses.
        /// </summary>
        [HttpPost]
        [ActionName("UploadActivationFile")]
        public async Task<string> UploadActivationFile()
        {
            byte[] buffer;
            ReadBytesFromFileUpload(out buffer);

            await ClientFactory.SelbeLixBillingClient.UploadActivationFile(new UploadFileContent
            {
                Content = buffer
            });


            // Serialized by hand into a string rather than returned as a JsonResult, so the
            // action's return type is string.
            var jsSerializer = JavaScriptSerializerExtensions.CreateJavaScriptSerializer();
            var result = new { error = (string)null, status = 200, value = (string)null };
            return jsSerializer.Serialize(result);
        }

        /// <summary>
        /// Requires exactly one uploaded file and rejects anything over 10 × 1024 × 1024 =
        /// 10,485,760 bytes. The stream is rewound to position 0 before reading, in case something
        /// read it earlier. The content is returned as text through a StreamReader.
        /// </summary>
        private string ReadFromFileUpload()
        {
            // Zero files and two or more files both fail this check. Only a request carrying
            // exactly one file continues.
            if (Request.Files.Count != 1)
            {
                throw new Exception("No file found to upload");
            }

            var file = Request.Files[0];
            file.InputStream.Position = 0;
            if (file.InputStream.Length > 10 * 1024 * 1024)
                throw new JsonException("Too big to be true");
            

            var streamReader = new StreamReader(file.InputStream);
            return streamReader.ReadToEnd();
        }

        /// <summary>
        /// Same checks as ReadFromFileUpload, but returns the raw bytes. Example: a 3,000,000-byte
        /// file gets a 3,000,000-byte buffer. An 11,000,000-byte file throws before any buffer is
        /// allocated.
        /// </summary>
        private void ReadBytesFromFileUpload(out byte[] buffer)
        {
            if (Request.Files.Count != 1)
            {
                throw new Exception("No file found to upload");
            }

            var file = Request.Files[0];
            file.InputStream.Position = 0;

            if(file.InputStream.Length > 10*1024*1024)
                throw new JsonException("Too big to be true");

            // The size limit keeps the length far below int.MaxValue, so casting it to int for the
            // Read call cannot overflow.
            buffer = new byte[file.InputStream.Length];
            file.InputStream.Read(buffer, 0, (int)file.InputStream.Length);
        }

        [HttpPost]
        public async Task<JsonResult> GenerateActivationText(ActivationInfoIn input)
        {
            // The generated activation text is returned in the JsonDataSet wrapper.
            var res = await ClientFactory.SelbeLixBillingClient.GenerateActivationText(input);
            return JsonDataSet(res);
        }

        [HttpPost]
        public async Task<JsonResult> ActivateOnline(ActivationInfoIn input)
        {
            // Online activation failures propagate as exceptions. The fixed status-200 object is
            // reached only when activation completes.
            await ClientFactory.SelbeLixBillingClient.ActivateOnline(input);
            
            var result = new { error = (string)null, status = 200, value = (string)null };
            return Json(result);
        }

        /// <summary>
        /// Builds an absolute confirmation link from the current request URL and sends it, with the
        /// signed-in user's name, along with the trial request. The billing side can then email a
        /// link back to ConfirmEmailForLicense.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> RequestTrialLicense(TrialLicenseRequestIn input)
        {
            String userName = System.Web.HttpContext.Current.User.Identity.Name;
            string redirectPage = "ConfirmEmailForLicense";
            // Relative Uri resolution replaces the last path segment. Example: a request to
            // /SelbeLixBillingAdmin/RequestTrialLicense yields
            // /SelbeLixBillingAdmin/ConfirmEmailForLicense on the same scheme and host.
            var redirectLink = new Uri(this.Request.Url, redirectPage).AbsoluteUri;
            input.RedirectUrl = redirectLink;

            var result = await ClientFactory.SelbeLixBillingClient.RequestTrialLicense(input, userName);
            return JsonDataSet(result);
        }

        /// <summary>
        /// A GET action reached from the emailed confirmation link. A link click carries no
        /// anti-forgery token, so validation is turned off for this action. It renders a result
        /// page that links back to the license workspace.
        /// </summary>
        [HttpGet]
        [DoNotValidateAntiForgeryToken]
        public async Task<ViewResult> ConfirmEmailForLicense(string userId, string code, string requestId)
        {
            var emailConfirmationInfo = new EmailConfirmationInfoIn { UserId = userId, Code = code, RequestId = requestId };
            string userName = System.Web.HttpContext.Current.User.Identity.Name;
            var response = await ClientFactory.SelbeLixBillingClient.ConfirmEmailForLicense(emailConfirmationInfo, userName);

            var overviewLink = "/#Workspaces/SelbeLixBillingAdminExtension/license";
            // Only the success flag and message from the billing response are copied into the view
            // model.
            var licenseResponse = new LicenseResponseModel(new TrialLicenseResponse { IsSuccess = response.IsSuccess, Message = response.Message }, overviewLink);
            return View("~/Views/SelbeLixBillingAdmin/LicenseResponseTemplate.cshtml", licenseResponse);
        }

        [HttpPost]
        public async Task<JsonResult> ExtendTrialLicense(ActivationInfoIn input)
        {
            string res = await ClientFactory.SelbeLixBillingClient.ExtendTrialLicense(input);
            return Json(res);
        }

        [HttpPost]
        public async Task<JsonResult> GetEnabledFeatures()
        {
            // If the client call fails, an empty ProductFeatures is returned, so the portal falls
            // back to whatever that default object enables.
            try
            {
                var features = await ClientFactory.SelbeLixBillingClient.GetEnabledFeatures();
                return JsonDataSet(features);
            }
            catch (Exception ex)
            {
                return JsonDataSet(new ProductFeatures());
            }
        }


        /// <summary>
        /// The service name under which GetBillingRPEndpointModel looks up the resource provider in
        /// the admin management client.
        /// </summary>
        private static string RegisteredServiceName
        {
            get { return SelbeLix.WAP.Billing.ApiClient.SelbeLixBillingAdminClient.RegisteredServiceName; }
        }

        [HttpPost]
        [ActionName("AdminSettings")]
        public async Task<JsonResult> GetAdminSettings()
        {
            // Database settings are requested only when the provider is registered. Otherwise
            // DBSettings stays as the AdminSettingsModel constructor set it.
            var rpEP = await GetBillingRPEndpointModel();

            var model = new AdminSettingsModel(rpEP);
            if (rpEP.IsRPRegistered)
            {
                try
                {
                    model.DBSettings = await ClientFactory.SelbeLixBillingClient.GetRPDBSettingsAsync();
                }
                catch (Exception ex)
                {
                    model.DBSettings = new RPSettings();
                }
            }
            return JsonDataSet(model);
        }
        
        /// <summary>
        /// Asks the admin management client for the registered provider and converts it to the
        /// endpoint model. When the management service answers not-found, it returns an
        /// unregistered placeholder instead of throwing. Other errors are rethrown.
        /// </summary>
        private static async Task<BillingRPEndpointModel> GetBillingRPEndpointModel()
        {
            BillingRPEndpointModel rpEP;
            try
            {
                var rp = await ClientFactory.AdminManagementClient.GetResourceProviderAsync(RegisteredServiceName, Guid.Empty.ToString());
                rpEP = BillingRPEndpointModel.FromResourceProviderEndpoint(rp);
                // FromResourceProviderEndpoint does not set the registration flag here, so it is
                // set explicitly. Callers branch on this flag.
                rpEP.IsRPRegistered = true;
            }
            catch (ManagementClientException ex)
            {
                if (ex.StatusCode == HttpStatusCode.NotFound)
                {
                    // Placeholder values prefill the registration form when no provider exists
                    // yet. IsRPRegistered stays false, so callers skip the billing API.
                    rpEP = new BillingRPEndpointModel
                    {
                        IsRPRegistered = false,
                        EndpointAddress = "http://PleaseFillHere:30045",
                        Username = "admin",
                    };
                }
                else
                {
                    // Non-404 management errors are rethrown from inside this catch block. A
                    // sibling catch clause does not see them, so they skip the logging below.
                    throw;
                }
            }
            catch (Exception ex)
            {
                // Any exception other than ManagementClientException is written to the Application
                // log, then rethrown unchanged.
                Log.WriteError("Application", "Exception getting RP. Exception:\n" + ex);
                throw;
            }
            return rpEP;
        }

        [HttpPost]
        [ActionName("RegisterResourceProvider")]
        public async Task<JsonResult> RegisterResourceProvider(BillingRPEndpointModel input)
        {
            // The registrar creates or updates the provider using a fresh admin client. A failed
            // result is turned into an HTTP 400 carrying its message, and a successful result is
            // returned as JSON.
            var result = await ResourceProviderRegistrar.CreateOrUpdateRP(input, new SelbeLixBillingAdminClient());
            if (!result.IsSuccess)
            {
                throw new HttpException(400, result.Message);
            }
            return Json(result);
        }

        [HttpPost]
        [ActionName("RPDBSettings")]
        public async Task<JsonResult> GetRPDBSettings()
        {
            // With no registered provider, an empty RPSettings is returned and the billing API is
            // not called.
            var rpEP = await GetBillingRPEndpointModel();
            if (!rpEP.IsRPRegistered)
            {
                return JsonDataSet(new RPSettings());
            }
            var out1 = await ClientFactory.SelbeLixBillingClient.GetRPDBSettingsAsync();
            return JsonDataSet(out1);
        }

        [HttpPost]
        [ActionName("UpdateRPDBSettings")]
        public async Task<JsonResult> UpdateRPDBSettings(RPSettings newSettings)
        {
            // The submitted settings are forwarded as they are, and the API's reply is returned in
            // the JsonDataSet wrapper.
            var out1 = await ClientFactory.SelbeLixBillingClient.UpdateRPDBSettingsAsync(newSettings);
            return JsonDataSet(out1);
        }

        [HttpPost]
        [ActionName("UpgradeRPDB")]
        public async Task<JsonResult> UpgradeRPDB()
        {
            var result = await ClientFactory.SelbeLixBillingClient.UpgradeRPDBAsync();
            return Json(result);
        }

        [HttpPost]
        public async Task<JsonResult> GetAgents()
        {
            ICollection<AgentInfo> agents = await ClientFactory.SelbeLixBillingClient.GetAgents();
            return JsonDataSet(agents);
        }

        [HttpPost]
        [ActionName("GetAgentLogs")]
        public async Task<JsonResult> GetAgentLogs(Query gridOptions)
        {
            var infos = await ClientFactory.SelbeLixBillingClient.GetAgentLogsAync();
            return JsonDataSet(infos);
        }

        [HttpPost]
        public async Task<JsonResult> ListPricingProfile()
        {
            // A failing profile listing becomes an empty list, so the profiles grid shows no rows
            // instead of an error.
            try
            {
                IEnumerable<PricingProfile> profiles = await ClientFactory.SelbeLixBillingClient.ListPricingProfile();
                return JsonDataSet(profiles);
            }
            catch (Exception ex)
            {
                return JsonDataSet(new List<PricingProfile>());
            }
        }

        [HttpPost]        
        public async Task<JsonResult> AddPricingProfile(PricingProfileIn input)
        {
            Requires.Argument("input", input).NotNull();

            // New profiles are wrapped in PricingProfile before being sent. Updates below send the
            // PricingProfileIn itself.
            await ClientFactory.SelbeLixBillingClient.AddPricingProfile(new PricingProfile(input));
            return Json("Success");
        }

        [HttpPost]
        public async Task<JsonResult> UpdatePricingProfile(PricingProfileIn input)
        {
            Requires.Argument("input", input).NotNull();

            await ClientFactory.SelbeLixBillingClient.UpdatePricingProfile(input);
            return Json("Success");
        }

        [HttpPost]        
        public async Task<JsonResult> DeletePricingProfile(int id)
        {
            Requires.Argument("id", id).NotNull();

            await ClientFactory.SelbeLixBillingClient.DeletePricingProfile(id);
            return Json("Success");
        }

        /// <summary>
        /// Imports a pricing profile from an uploaded JSON file. Reading the file happens outside
        /// the try, so a missing or oversized upload escapes to the exception handler. A billing
        /// failure is reported in the result with status 500.
        /// </summary>
        [HttpPost]        
        public async Task<string> ImportPricingProfile(int id, string newProfileName)
        {
            byte[] buffer;
            ReadBytesFromFileUpload(out buffer);

            string output;
            int statusOut;
            try
            {
                var importInput = new PricingProfileImportIn
                {
                    Id = id,
                    ProfileName = newProfileName,
                    JsonContent = buffer
                };
                output = await ClientFactory.SelbeLixBillingClient.ImportPricingProfileAsync(importInput);
                statusOut = 200;
            }
            catch (Exception ex)
            {
                // The exception message travels in the error field with status 500. On success the
                // API's output also sits in the error field, with status 200, so the caller tells
                // the cases apart by status.
                output = ex.Message;
                statusOut = 500;
            }

            var jsSerializer = JavaScriptSerializerExtensions.CreateJavaScriptSerializer();
            var result = new { error = output, status = statusOut, value = (string)null };
            return jsSerializer.Serialize(result);
        }

        [HttpGet]
        [OutputCache(Duration = 0)]
        public async Task<FileContentResult> ExportPricingProfile(int id)
        {
            var exportOut = await ClientFactory.SelbeLixBillingClient.ExportPricingProfileAsync(id);
            // The file name combines the profile's name and id. Example: name Standard and id 7
            // give PricingProfile_Standard_7.json.
            var fileName = String.Format("PricingProfile_{0}_{1}.json", exportOut.Name, exportOut.Id);
            return File(exportOut.JsonContent, "application/json", fileName);
        }

        [HttpPost]
        public async Task<JsonResult> ClonePricingProfile(int id, string newDisplayName)
        {
            Requires.Argument("id", id).NotNull();

            await ClientFactory.SelbeLixBillingClient.ClonePricingProfile(id, newDisplayName);
            return Json("Success");
        }

        [HttpPost]
        public async Task<JsonResult> GetAllActivePricingProfilesWithMapping()
        {
            try
            {
                List<BasePricingProfileMappingDataOut> mappings = await ClientFactory.SelbeLixBillingClient.GetAllActivePricingProfilesWithMapping();
                return JsonDataSet(mappings);
            }
            catch (Exception ex)
            {
                return JsonDataSet(new List<BasePricingProfileMappingDataOut>());
            }
        }

        [HttpPost]
        public async Task<JsonResult> ShowEligiblePricingProfilesForId(int id)
        {
            Requires.Argument("id", id).NotNull();

            var profiles = await ClientFactory.SelbeLixBillingClient.ShowEligiblePricingProfilesForId(id);
            return Json(profiles);
        }

        [HttpPost]
        public async Task<JsonResult> GetPaymentDefinition(string userId, long invoiceId)
        {
            Requires.Argument("userId", userId);
            Requires.Argument("invoiceId", invoiceId);

            // The caller's address from the request is forwarded with the user and invoice ids
            // when requesting the payment definition.
            var ipAddress = Request.UserHostAddress;

            var paymentProfileDef = await ClientFactory.SelbeLixBillingClient.GetPaymentDefinition(userId, invoiceId, ipAddress);
            return Json(paymentProfileDef);
        }

        /// <summary>
        /// Receives the payment gateway's form post after a sale. The post comes from outside the
        /// portal, so anti-forgery validation is turned off. Every form field is logged and
        /// collected. For a sale, the referenced invoice is looked up and its owner's payment is
        /// posted to the billing API.
        /// </summary>
        [HttpPost]
        [DoNotValidateAntiForgeryToken]
        public async Task<ViewResult> PaymentPostback()
        {
            NameValueCollection requestParams = HttpContext.Request.Params;
            // Keys come from the form only, while values are read through Request.Params. Form
            // keys are distinct, so Add never meets a duplicate.
            string[] requestKeys = HttpContext.Request.Form.AllKeys;

            StringBuilder formsInfo = new StringBuilder();
            Dictionary<string, string> paramsDict = new Dictionary<string, string>();
            for (int i = 0; i < requestKeys.Length; i++)
            {
                string key = requestKeys[i];
                string val = requestParams[key];

                paramsDict.Add(key, val);
                formsInfo.AppendFormat("{0}: {1}\n", key, val);
            }

            // Every received field and value is written to the Application event log as a Warning
            // entry.
            EventLog.WriteEntry("Application",
                "Received Cybersource postback.\nParams:\n" + formsInfo,
                EventLogEntryType.Warning);

            var internalInvoiceId = requestParams["req_reference_number"];
            var requestTxType = requestParams["req_transaction_type"];
            // Only the "sale" transaction type is handled. Any other value, including a missing
            // one, falls through to the ApplicationException below.
            if (requestTxType == "sale")
            {
                // The gateway echoes the invoice id as the reference number. long.Parse throws if
                // the field is missing or not numeric.
                long invoiceId = long.Parse(internalInvoiceId);
                var invoiceDTO = await ClientFactory.SelbeLixBillingClient.GetInvoiceById(invoiceId);

                // The invoice is fetched only to learn its account user id, which is sent with the
                // full parameter set.
                var postBackData = new TenantPaymentProfileCreatePostBack { UserId = invoiceDTO.AccountUserId, Params = paramsDict };
                var output = await ClientFactory.SelbeLixBillingClient.PostPayment(postBackData);

                var invoiceAdminLink = "/#Workspaces/SelbeLixBillingAdminExtension/InvoicesListTab";
                var paymentResponse = new InvoicePaymentResponseModel(output, invoiceAdminLink);
                return View("~/Views/SelbeLixBillingAdmin/PaymentPostBackResponseTemplate.cshtml", paymentResponse);
            }

            throw new ApplicationException("Unknown Transaction Type: " + requestTxType);
        }

        [HttpPost]
        public async Task<JsonResult> GetTenantBasicProfiles()
        {
            var profiles = await ClientFactory.SelbeLixBillingClient.GetTenantBasicProfiles();
            return JsonDataSet(profiles);            
        }

        [HttpPost]
        public async Task<JsonResult> GetTenantFullProfiles()
        {
            var profiles = await ClientFactory.SelbeLixBillingClient.GetTenantFullProfiles();
            return JsonDataSet(profiles);            
        }

        [HttpPost]        
        public async Task<JsonResult> ApproveSignupRequest(long id)
        {
            Requires.Argument("id", id).NotNull();

            await ClientFactory.SelbeLixBillingClient.ApproveSignupRequest(id);
            return Json("Success");
        }

        [HttpPost]        
        public async Task<JsonResult> RejectSignupRequest(long id)
        {
            Requires.Argument("id", id).NotNull();

            await ClientFactory.SelbeLixBillingClient.RejectSignupRequest(id);
            return Json("Success");
        }

        [HttpPost]        
        public async Task<JsonResult> DeleteUserProfile(long id)
        {
            Requires.Argument("id", id).NotNull();

            await ClientFactory.SelbeLixBillingClient.DeleteUserProfile(id);
            return Json("Success");
        }

        [HttpPost]
        public async Task<JsonResult> GetUserProfileSettings()
        {
            try
            {
                // A failure reading the settings returns a default UserProfileSettingsOut, so the
                // settings page still loads.
                var settings = await ClientFactory.SelbeLixBillingClient.GetUserProfileSettings();
                return Json(settings);
            }
            catch (Exception ex)
            {
                return Json(new UserProfileSettingsOut());
            }
        }

        [HttpPost]
        public async Task<JsonResult> UpdateUserProfileSettings(UserProfileSettingsOut input)
        {
            try
            {
                // On failure this returns the exception message as a JSON string instead of the
                // settings object, so the caller must check which type came back.
                var settings = await ClientFactory.SelbeLixBillingClient.UpdateUserProfileSettings(input);
                return Json(settings);
            }
            catch (Exception ex)
            {
                return Json(ex.Message);
            }
        }

        [HttpPost]
        public async Task<JsonResult> ListUserCredits()
        {
            // A failing credits listing becomes an empty list rather than an error.
            try
            {
                var settings = await ClientFactory.SelbeLixBillingClient.ListUserCredits();
                return Json(settings);
            }
            catch (Exception ex)
            {
                return Json(new List<UserCreditsInfo>());
            }
        }

        [HttpPost]        
        public async Task<JsonResult> AddUserCredits(UserCreditsInfo input)
        {
            Requires.Argument("input", input).NotNull();
            
            await ClientFactory.SelbeLixBillingClient.AddUserCredits(input);
            return Json("Success");
        }

        [HttpPost]
        public async Task<JsonResult> ListTenantUserIds()
        {
            // The tenant user id list comes from the client's ListUserIds call.
            var result = await ClientFactory.SelbeLixBillingClient.ListUserIds();
            return Json(result);
        }

        [HttpPost]        
        public async Task<JsonResult> ListEligibileUsersForAddingCredits()
        {
            var settings = await ClientFactory.SelbeLixBillingClient.ListEligibileUsersForAddingCredits();
            return Json(settings);
        }

        [HttpPost]        
        public async Task<JsonResult> UpdateUserCredits(UserCreditsInfo input)
        {
            Requires.Argument("input", input).NotNull();

            await ClientFactory.SelbeLixBillingClient.UpdateUserCredits(input);
            return Json("Success");
        }

        [HttpPost]        
        public async Task<JsonResult> AddMeteredPricing(MeteredResourcePricing pricingData)
        {
            Requires.Argument("pricingData", pricingData).NotNull();

            await ClientFactory.SelbeLixBillingClient.AddMeteredPricingData(pricingData);
            return Json("Success");
        }

        [HttpPost]        
        public async Task<JsonResult> UpdateMeteredPricing(MeteredResourcePricing pricingData)
        {
            Requires.Argument("pricingData", pricingData).NotNull();

            await ClientFactory.SelbeLixBillingClient.UpdateMeteredPricingData(pricingData);
            return Json("Success");
        }

        [HttpPost]        
        public async Task<JsonResult> DeleteMeteredPricing(int id)
        {
            Requires.Argument("id", id).NotNull();

            await ClientFactory.SelbeLixBillingClient.DeleteMeteredPricingData(id);
            return Json("Success");
        }

        /// <summary>
        /// Served over GET, so AllowGet is required. Without it, MVC refuses to return a JsonResult
        /// for a GET request.
        /// </summary>
        [HttpGet]
        public async Task<JsonResult> CloneMeteredPricing(long id)
        {
            Requires.Argument("id", id).NotNull();
            var cloned = await ClientFactory.SelbeLixBillingClient.CloneMeteredPricingData(id);
            return Json(cloned, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public async Task<JsonResult> GetMeteredPricing(long id)
        {
            // Returns one metered pricing entry by id, in the JsonDataSet wrapper.
            var settings = await ClientFactory.SelbeLixBillingClient.GetMeteredPricingData(id);
            return JsonDataSet(settings);
        }

        [HttpPost]
        public async Task<JsonResult> ListMeteredPricing(int profileId, string providerName, bool isOnlyEnabled, Query gridOptions)
        {
            try
            {
                // Profile, provider, enabled-only flag and grid paging options are passed to the
                // billing API together.
                var settings = await ClientFactory.SelbeLixBillingClient.ListMeteredPricingData(profileId, providerName, isOnlyEnabled, gridOptions);
                return JsonDataSet(settings);
            }
            catch (Exception ex)
            {
                // On any failure the grid gets an empty QueryResult with zero filtered and total
                // counts.
                return JsonDataSet(new QueryResult<MeteredResourcePricingOut>
                {
                    filteredTotalCount = 0,
                    totalCount = 0,
                    items = new List<MeteredResourcePricingOut>()
                });
            }
        }

        [HttpPost]
        public async Task<JsonResult> ListMeteredPricingDataForService(string providerName, string serviceType)
        {
            var settings = await ClientFactory.SelbeLixBillingClient.ListMeteredPricingDataForService(providerName, serviceType);
            return JsonDataSet(settings);
        }

        [HttpPost]        
        public async Task<JsonResult> ListMeteredPricingForResource(string providerName, string serviceType, string meteredResourceName)
        {
            var settings = await ClientFactory.SelbeLixBillingClient.ListMeteredPricingForResource(providerName, serviceType,meteredResourceName);
            return JsonDataSet(settings);
        }

        [HttpPost]
        public async Task<JsonResult> ListFixedFeeAddOnMeterdPricing(int profileId, string serviceType)
        {
            var settings = await ClientFactory.SelbeLixBillingClient.ListFixedFeeAddOnMeterdPricing(profileId, serviceType);
            return JsonDataSet(settings);
        }

        /// <summary>
        /// Validates a unit-multiplier formula on the billing server. If the call fails, it reports
        /// an invalid formula with value -1 and an error message prefixed "Error contacting server:
        /// ". Example: a timeout message T becomes "Error contacting server: T".
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> EvaluateUnitMultiplier(string formula)
        {
            try
            {
                var formulaOut = await ClientFactory.SelbeLixBillingClient.EvaluateUnitMultiplierFormula(formula);
                return Json(formulaOut);
            }
            catch (Exception ex)
            {
                var message = "Error contacting server: " + ex.Message;
                return Json(new FormulaOut { IsValid = false, ErrorMessage = message, Value = -1 });
            }
        }

        /// <summary>
        /// Same contract as EvaluateUnitMultiplier, but for a custom formula. A client failure
        /// yields IsValid false and Value -1.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> EvaluateCustomFormula(string formula)
        {
            try
            {
                var formulaOut = await ClientFactory.SelbeLixBillingClient.EvaluateCustomrFormula(formula);
                return Json(formulaOut);
            }
            catch (Exception ex)
            {
                var message = "Error contacting server: " + ex.Message;
                return Json(new FormulaOut { IsValid = false, ErrorMessage = message, Value = -1 });
            }
        }

        [HttpPost]
        public async Task<JsonResult> UpdateInvoice(BillingInvoiceUpdateIn invoiceInfo)
        {
            await ClientFactory.SelbeLixBillingClient.UpdateInvoice(invoiceInfo);
            return Json("Success");
        }

        [HttpPost]
        public async Task<JsonResult> UpdateUserInvoice(BillingUserInvoiceUpdateIn invoiceInfo)
        {
            await ClientFactory.SelbeLixBillingClient.UpdateUserInvoice(invoiceInfo);
            return Json("Success");
        }

        /// <summary>
        /// The whole id array is sent in a single client call, not one call per invoice.
        /// </summary>
        [HttpPost]        
        public async Task<JsonResult> ApproveInvoices(long[] invoiceIds)
        {
            await ClientFactory.SelbeLixBillingClient.ApproveInvoices(invoiceIds);
            return Json("Success");
        }

        [HttpPost]        
        public async Task<JsonResult> ApproveUserInvoices(long[] invoiceIds)
        {
            await ClientFactory.SelbeLixBillingClient.ApproveUserInvoices(invoiceIds);
            return Json("Success");
        }

        [HttpPost]        
        public async Task<JsonResult> ApproveInvoice(long invoiceId)
        {
            await ClientFactory.SelbeLixBillingClient.ApproveInvoice(invoiceId);
            return Json("Success");
        }

        [HttpPost]        
        public async Task<JsonResult> ApproveUserInvoice(long invoiceId)
        {
            await ClientFactory.SelbeLixBillingClient.ApproveUserInvoice(invoiceId);
            return Json("Success");
        }

        [HttpPost]        
        public async Task<JsonResult> MarkInvoiceAsPaid(long invoiceId)
        {
            await ClientFactory.SelbeLixBillingClient.MarkInvoiceAsPaid(invoiceId);
            return Json("Success");
        }

        [HttpPost]        
        public async Task<JsonResult> MarkUserInvoiceAsPaid(long invoiceId)
        {
            await ClientFactory.SelbeLixBillingClient.MarkUserInvoiceAsPaid(invoiceId);
            return Json("Success");
        }

        [HttpPost]
        public async Task<JsonResult> GetUnProcessedBillingInvoices()
        {
            // The same client call as GetInvoices, with the flag fixed to false.
            var results = await ClientFactory.SelbeLixBillingClient.GetInvoices(false);
            return JsonDataSet(results);
        }

        [HttpPost]
        public async Task<JsonResult> GetInvoices(bool isSendAllInvoices)
        {
            var results = await ClientFactory.SelbeLixBillingClient.GetInvoices(isSendAllInvoices);
            return JsonDataSet(results);
        }

        [HttpPost]
        public async Task<JsonResult> GetBillingInvoicesForMonth(DateTime month)
        {
            var result = await ClientFactory.SelbeLixBillingClient.GetBillingInvoicesForMonth(month);
            return JsonDataSet(result);
        }

        [HttpPost]
        public async Task<JsonResult> GetBillingUserInvoicesForMonth(DateTime month)
        {
            var result = await ClientFactory.SelbeLixBillingClient.GetBillingUserInvoicesForMonth(month);
            return JsonDataSet(result);
        }

        [HttpPost]
        public async Task<JsonResult> GetUsageAggregationStatus()
        {
            var result = await ClientFactory.SelbeLixBillingClient.GetUsageAggregationStatus();
            return Json(result);
        }

        [HttpPost]
        public async Task<JsonResult> GetCostEstimate(List<UsageRecordIn> input)
        {
            var result = await ClientFactory.SelbeLixBillingClient.GetCostEstimateAsync(input);
            return Json(result);
        }

        [HttpPost]
        public async Task<JsonResult> GetInvoiceCycles()
        {
            var result = await ClientFactory.SelbeLixBillingClient.GetInvoiceCyclesAsync();
            return Json(result);
        }

        [HttpPost]
        public async Task<JsonResult> ListInvoices(InvoiceFilterInput invoiceFilterInput)
        {
            var result = await ClientFactory.SelbeLixBillingClient.ListInvoicesAsync(invoiceFilterInput);
            return Json(result);
        }

        [HttpPost]
        public async Task<JsonResult> ListUserInvoices(InvoiceFilterInput invoiceFilterInput)
        {
            var result = await ClientFactory.SelbeLixBillingClient.ListUserInvoicesAsync(invoiceFilterInput);
            return JsonDataSet(result);
        }

        /// <summary>
        /// The email must be at most 300 characters and a valid address, and the invoice id at most
        /// 10 characters. Both are checked before the billing API is called.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> GetTenantExternalInvoiceLink(string  emailId, string invoiceId)
        {
            Requires.Argument("emailId", emailId).ValidMaxLength(300).ValidEmailAddress();
            Requires.Argument("invoiceId", invoiceId).ValidMaxLength(10);
            var result = await ClientFactory.SelbeLixBillingClient.GetTenantExternalInvoiceLinkAsync(emailId, invoiceId);
            return Json(result);

        }

        [HttpGet]
        [OutputCache(Duration = 0)]
        public async Task<FileContentResult> DownloadInvoice(long invoiceId)
        {
            var invoice = await ClientFactory.SelbeLixBillingClient.DownloadInvoiceAsync(invoiceId);
            // Invoices are served as PDF under the file name the billing API supplies.
            return File(invoice.Data, "application/pdf", invoice.FileName);
        }

        [HttpGet]
        [OutputCache(Duration = 0)]
        public async Task<FileContentResult> DownloadUserInvoice(long invoiceId)
        {
            var invoice = await ClientFactory.SelbeLixBillingClient.DownloadUserInvoiceAsync(invoiceId);
            return File(invoice.Data, "application/pdf", invoice.FileName);
        }

        /// <summary>
        /// Builds a monthly invoice CSV. The column order and CSV settings come from the billing
        /// API, and the row properties are read by reflection from the output type. new DateTime
        /// throws for a month outside 1 to 12.
        /// </summary>
        [HttpGet]
        [OutputCache(Duration = 0)]
        public async Task<FileContentResult> DownloadInvoicesAsCsv(int year, int month, bool isUserLevel)
        {
            var invoiceCycle = new DateTime(year, month, 1);
            // ToList gives a separate list, which FilterColumn can change in the user-level
            // branch.
            var colOrder = (await ClientFactory.SelbeLixBillingClient.GetCsvColumnOrderForAllInvoices()).ToList();
            var csvSettings = await ClientFactory.SelbeLixBillingClient.GetDefaultCsvSettings();
            byte[] downloadFile = null;
            if (!isUserLevel)
            {
                var rows = await ClientFactory.SelbeLixBillingClient.GetBillingInvoicesForMonth(invoiceCycle);
                // Public instance properties with getters are the candidate columns, and the
                // helper arranges them according to colOrder.
                var props = typeof(BillingInvoiceOut).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty);
                downloadFile = CsvColumnOrderingHelper.GetCsvFileContentBytes(colOrder, props, rows, csvSettings);
            }
            else
            {
                var rows = await ClientFactory.SelbeLixBillingClient.GetBillingUserInvoicesForMonth(invoiceCycle);
                var props = typeof(BillingUserInvoiceOut).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty);
                // User-level invoices drop the subscription-related columns before the CSV is
                // built.
                FilterColumn(colOrder);
                downloadFile = CsvColumnOrderingHelper.GetCsvFileContentBytes(colOrder, props, rows, csvSettings);
            }

            // The file name uses the date format from the CSV settings applied to the first day of
            // the month.
            var fileName = string.Format("MonthlyInvoices_{0}.csv", invoiceCycle.ToString(csvSettings.DateFormatForCsvFileName));
            return File(downloadFile, "application/binary", fileName);
        }

        /// <summary>
        /// Removes from colOrder the one column whose name contains each listed text. Matching is
        /// by substring, and SingleOrDefault throws InvalidOperationException if two columns
        /// contain the same text. A text that matches no column is skipped.
        /// </summary>
        private static void FilterColumn(List<string> colOrder)
        {
            var removeColumnList = new List<string> { "Subscription_Id", "PlanName", "SubscriptionName" };
            foreach (var col in removeColumnList)
            {
                var colWithName = colOrder.SingleOrDefault(i => i.Contains(col));
                if (colWithName != null)
                {
                    colOrder.Remove(colWithName);
                }
            }
        }

        [HttpPost]
        public async Task<JsonResult> GetSubscriptionsDataForCurrentMonth()
        {
            var result = await ClientFactory.SelbeLixBillingClient.GetSubscriptionsDataForCurrentMonth();
            return Json(result);
        }

        [HttpPost]
        public async Task<JsonResult> GetInvoiceCsvColumnsName()
        {
            var result = await ClientFactory.SelbeLixBillingClient.GetInvoiceCsvColumnsName();
            return Json(result);
        }

        [HttpPost]
        public async Task<JsonResult> AddSubscriptionProperties(SubscriptionPropertiesIn input)
        {
            Requires.Argument("input", input).NotNull();

            await ClientFactory.SelbeLixBillingClient.AddSubscriptionProperties(input);
            return Json("Success");
        }

        [HttpPost]
        public async Task<JsonResult> GetProviderNames()
        {
            var result = await ClientFactory.SelbeLixBillingClient.GetProviderNamesAsync();
            return Json(result);
        }

        [HttpPost]
        public async Task<JsonResult> ListBillingHistory(BillingCyclePeriodInput billingCycle)
        {
            // Uses the admin variant of the billing-history call, returned in the JsonDataSet
            // wrapper.
            var result = await ClientFactory.SelbeLixBillingClient.ListBillingHistoryForAdminAsync(billingCycle);
            return JsonDataSet(result);
        }

        [HttpPost]
        public async Task<JsonResult> GetBillingCycles()
        {
            var cyclePeriods = await ClientFactory.SelbeLixBillingClient.GetBillingCyclesAsync();
            return Json(cyclePeriods);
        }

        [HttpGet]
        [OutputCache(Duration = 0)]
        public async Task<FileContentResult> DownloadDailyUsage(string subscriptionId, int year, int month, string currencySymbol, bool isOverallUsage, bool isOverallDetailedUsage)
        {
            // Both flags are forwarded unchanged. The billing API decides the file's contents and
            // its name.
            var fileContent = await ClientFactory.SelbeLixBillingClient.DownloadDailyUsage(subscriptionId, year, month, currencySymbol, isOverallUsage, isOverallDetailedUsage);
            return File(fileContent.Data, "application/binary", fileContent.FileName);
        }

        [HttpGet]
        [OutputCache(Duration = 0)]
        public async Task<FileContentResult> DownloadMonthUsage(string subscriptionId, int year, int month, string currencySymbol, bool isOverallUsage, bool isOverallDetailedUsage)
        {
            var fileContent = await ClientFactory.SelbeLixBillingClient.DownloadMonthUsage(subscriptionId, year, month, currencySymbol, isOverallUsage, isOverallDetailedUsage);
            return File(fileContent.Data, "application/binary", fileContent.FileName);
        }


        /// <summary>
        /// Builds a CSV of VM usage for the month. The first day of the month is sent to the
        /// billing API as an invariant-culture "yyyy-MM-dd" string, so the request does not depend
        /// on the server's culture.
        /// </summary>
        [HttpGet]
        [OutputCache(Duration = 0)]
        public async Task<FileContentResult> DownloadVMSummary(int year, int month)
        {
            var startDate = new DateTime(year, month, 1);

            // Like the invoice export, the column order is copied into a list before use.
            var colOrder = (await ClientFactory.SelbeLixBillingClient.GetCsvColumnOrderForVMSummary()).ToList();
            var props = GetVMSummaryPropertyInfo();
            var rows = await ClientFactory.SelbeLixBillingClient.GetVMSummary(startDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture), "true");

            return await GetFileConetentForVMSummary(props, rows, startDate, colOrder);
        }

        private static PropertyInfo[] GetVMSummaryPropertyInfo()
        {
            return typeof(VMSummaryOut).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty);
        }

        /// <summary>
        /// Fetches the default CSV settings, builds the file bytes with the ordering helper, and
        /// names the file VMUsageReport_ followed by the start date in the configured format.
        /// </summary>
        private async Task<FileContentResult> GetFileConetentForVMSummary(PropertyInfo[] props, IEnumerable<object> rows, DateTime startDate, List<string> colOrder)
        {
            var csvSettings = await ClientFactory.SelbeLixBillingClient.GetDefaultCsvSettings();
            var fileContent = CsvColumnOrderingHelper.GetCsvFileContentBytes(colOrder, props, rows, csvSettings);
            var fileName = String.Format("VMUsageReport_{0}.csv", startDate.ToString(csvSettings.DateFormatForCsvFileName));
            return File(fileContent, "application/binary", fileName);
        }

        [HttpPost]
        public async Task<JsonResult> ListNotificationRules()
        {
            var result = await ClientFactory.SelbeLixBillingClient.ListNotificationRulesAync();
            return JsonDataSet(result);
        }

        [HttpPost]        
        public async Task<JsonResult> AddNotificationRule(NotificationRuleIn input)
        {
            Requires.Argument("input", input).NotNull();

            await ClientFactory.SelbeLixBillingClient.AddNotificationRuleAsync(input);
            return Json("Success");
        }

        [HttpPost]        
        public async Task<JsonResult> UpdateNotificationRule(NotificationRuleIn input)
        {
            Requires.Argument("input", input).NotNull();

            await ClientFactory.SelbeLixBillingClient.UpdateNotificationRuleAsync(input);
            return Json("Success");
        }

        [HttpPost]        
        public async Task<JsonResult> DeleteNotificationRule(int id)
        {
            Requires.Argument("id", id).NotNull();

            await ClientFactory.SelbeLixBillingClient.DeleteNotificationRuleAsync(id);
            return Json("Success");
        }

        [HttpPost]
        public async Task<JsonResult> ClearAllAlertRules()
        {
            // Clears every alert rule with one call and returns "Success" once it completes.
            await ClientFactory.SelbeLixBillingClient.ClearAllAlertRulesAsync();
            return Json("Success");            
        }

        [HttpPost]
        public async Task<JsonResult> ClearAllNotifications()
        {
            await ClientFactory.SelbeLixBillingClient.ClearAllNotificationsAsync();
            return Json("Success");
        }

        [HttpPost]        
        public async Task<JsonResult> DeleteNotification(int id)
        {
            Requires.Argument("id", id).NotNull();

            await ClientFactory.SelbeLixBillingClient.DeleteNotificationAsync(id);
            return Json("Success");
        }

        [HttpPost]        
        public async Task<JsonResult> DismissNotification(int id)
        {
            Requires.Argument("id", id).NotNull();

            await ClientFactory.SelbeLixBillingClient.DismissNotificationAsync(id);
            return Json("Success");
        }

        [HttpPost]
        public async Task<JsonResult> ListNotificationsOutbox()
        {
            var result = await ClientFactory.SelbeLixBillingClient.ListNotificationsOutboxAsync();
            return JsonDataSet(result);
        }

        [HttpPost]
        [ActionName("GetDeployments")]
        public async Task<JsonResult> GetDeployments(Query gridOptions)
        {
            // A failure listing deployments yields an empty list, so the deployments grid loads
            // empty.
            try
            {
                var infos = await ClientFactory.SelbeLixBillingClient.GetDeploymentsAsync();
                return JsonDataSet(infos);
            }
            catch (Exception)
            {
                return JsonDataSet(new List<DeploymentInfoOut>());
            }
        }

        [HttpPost]
        [ActionName("GetOperations")]
        public async Task<JsonResult> GetOperations(int deploymentId)
        {
            // Operations for a deployment fall back to an empty list on any failure.
            try
            {
                List<OperationInfoOut> outs = await ClientFactory.SelbeLixBillingClient.GetOperationsAsync(deploymentId);
                return JsonDataSet(outs);
            }
            catch (Exception)
            {
                return JsonDataSet(new List<OperationInfoOut>());
            }
        }

        [HttpPost]
        [ActionName("RunOperation")]
        public async Task<JsonResult> RunOperation(RunOperationInput input)
        {
            // The operation input is forwarded as it is, and the fixed string returns after the
            // call completes.
            await ClientFactory.SelbeLixBillingClient.RunOperationAsync(input);
            return Json("Sucesss");
        }

        [HttpPost]
        [ActionName("RetryDeployment")]
        public async Task<JsonResult> RetryDeployment(long id)
        {
            await ClientFactory.SelbeLixBillingClient.RetryDeploymentAsync(id);
            return Json("Sucesss");
        }

        [HttpPost]
        [ActionName("PauseDeployment")]
        public async Task<JsonResult> PauseDeployment(long id)
        {
            // The long id is narrowed to int in an unchecked cast. Values above int.MaxValue keep
            // only their low 32 bits. CancelDeployment below narrows its id the same way.
            await ClientFactory.SelbeLixBillingClient.PauseDeploymentAsync((int)id);
            return Json("Sucesss");
        }

        [HttpPost]
        [ActionName("CancelDeployment")]
        public async Task<JsonResult> CancelDeployment(long id)
        {
            await ClientFactory.SelbeLixBillingClient.CancelDeploymentAsync((int)id);
            return Json("Sucesss");
        }

        [HttpPost]
        [ActionName("GetAllCspCustomerProfiles")]
        public async Task<JsonResult> GetAllCspCustomerProfiles()
        {
            var profiles = await ClientFactory.SelbeLixBillingClient.GetAllCspCustomerProfiles();
            return Json(profiles);
        }

        [HttpPost]        
        public async Task<JsonResult> ApproveCspCustomerSignupRequest(string subscriptionId, string customerTenantId)
        {
            // Both identifiers are required. A null in either throws before the approval call.
            Requires.Argument("subscriptionId", subscriptionId).NotNull();
            Requires.Argument("customerTenantId", customerTenantId).NotNull();

            await ClientFactory.SelbeLixBillingClient.ApproveCspCustomerSignupRequest(subscriptionId, customerTenantId);
            return Json("Success");
        }

        [HttpPost]        
        public async Task<JsonResult> RejectCspCustomerSignupRequest(string subscriptionId, string customerTenantId)
        {
            Requires.Argument("subscriptionId", subscriptionId).NotNull();
            Requires.Argument("customerTenantId", customerTenantId).NotNull();

            await ClientFactory.SelbeLixBillingClient.RejectCspCustomerSignupRequest(subscriptionId, customerTenantId);
            return Json("Success");
        }

        [HttpPost]
        public async Task<JsonResult> DeleteCspCustomerProfile(string subscriptionId, string customerTenantId)
        {
            Requires.Argument("subscriptionId", subscriptionId).NotNull();
            Requires.Argument("customerTenantId", customerTenantId).NotNull();

            await ClientFactory.SelbeLixBillingClient.DeleteCspCustomerProfile(subscriptionId, customerTenantId);
            return Json("Success");
        }

        [HttpPost]
        public async Task<JsonResult> UpdateCspSubscriptionStatus(string customerId, string offerSubscriptionId, string status)
        {
            // All three values must be non-null, and the billing API's response is returned as it
            // is.
            Requires.Argument("customerId", customerId).NotNull();
            Requires.Argument("offerSubscriptionId", offerSubscriptionId).NotNull();
            Requires.Argument("status", status).NotNull();

            var response = await ClientFactory.SelbeLixBillingClient.UpdateCspSubscriptionStatus(customerId, offerSubscriptionId, status);

            return Json(response);
        }

        [HttpPost]        
        [ActionName("GetAllCspCustomerSubscriptions")]
        public async Task<JsonResult> GetAllCspCustomerSubscriptions()
        {
            try
            {
                // On success the customer list is returned. On failure a default QueryResult built
                // with no property values is returned instead.
                List<CspCustomerInformationOut> customers = await ClientFactory.SelbeLixBillingClient.GetAllCspCustomerSubscriptions();
                return JsonDataSet(customers);
            }
            catch (Exception ex)
            {
                return JsonDataSet(new QueryResult<CspCustomerInformationOut>());
            }
        }                
    }
}
