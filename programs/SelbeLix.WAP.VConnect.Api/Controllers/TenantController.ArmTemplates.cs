/*
 * Serves the tenant's HTTP actions for Azure Resource Manager templates and for deployment request
 * attachments. Private templates live in the SQL store reached through the data context.
 * Repository templates are read from an Azure Storage table, limited to one configured publisher,
 * and local share templates are read from folders on disk. The clone actions copy either kind into
 * a new private template of the subscription. A deployment takes the Azure group's real location,
 * merges the template's stored parameter definitions with the caller's values, and starts the run
 * through the API gateway. Several actions first check the license and the feature, and each
 * action opens its own data context.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Http;
using SelbeLix.Api;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Common.Service;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Azure;
using SelbeLix.WAP.VConnect.DataContracts.Deployments;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Platforms.Azure;
using SelbeLix.WAP.Common.VConnect;
using Newtonsoft.Json;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Table;
using Microsoft.WindowsAzure;

using System.Threading.Tasks;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using TemplateDetailsLocalShare = SelbeLix.WAP.VConnect.DataContracts.TemplateDetails.LocalShareTemplateDetails;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
	public sealed partial class TenantController : AdminTenantCommonController
	{
		#region COMMON

		#region DeploymentRequests

		#region DownloadAttachment
		[HttpGet]
		[ActionName("DownloadAttachment")]
		public DeploymentRequestAttachmentDataOut DownloadAttachment(string subscriptionId, long attachmentId)
		{
			VConnectLicenseManager.CheckLicenseViolations();
			VConnectLicenseManager.CheckFeatureValidity(FeatureCodes.DeploymentRequests);
	
			// The RMS context serves both the ownership check and the content read below, so one
			// context is used for the whole request.
			var context = GetRmsContext();
			try
			{
				// Only an attachment of a request form of this subscription's deployment requests is handed out.
				using (var dataContext = GetDataContext())
				{
					// Form ids are gathered in SQL and then checked one by one against the
					// management service. Any stops at the first form holding the attachment, so
					// the number of service calls depends on where the match sits.
					if (!dataContext.DeploymentRequestWorkflows.Where(w => w.DeploymentRequest.SubscriptionId == subscriptionId && w.RequestFormId != null).Select(w => w.RequestFormId.Value).ToList()
						.Any(requestFormId => context.ManagementDataService.GetRequestFormAttachments(requestFormId).Any(a => a.AttachmentId == attachmentId)))
					{
						throw new SelbeLixOpError(GlbConstants.messageAttachmentDoesNotExists);
					}
				}

				// The content is read only after the ownership check passes, so an attachment of
				// another subscription is never loaded.
				byte[]fileData = context.ManagementService.GetAttachmentContentAsBytes(attachmentId);

				if (fileData == null)
				{
					throw new SelbeLixOpError(GlbConstants.messageAttachmentDoesNotExists);
				}

				return new DeploymentRequestAttachmentDataOut
				{
				   FileContents = fileData
				};
			}
			catch (Exception exp)
			{
				var msg = exp.Message;
				EventLogLogger.LogError(exp.Message);
				throw new SelbeLixOpError(msg);
			}
		}
		#endregion DownloadAttachment
		#endregion DeploymentRequests

		#region ArmTemplates

		[HttpPost]
		public long CreateArmTemplate(string subscriptionId, ArmTemplateInput input)
		{
			VConnectLicenseManager.CheckLicenseViolations();
			VConnectLicenseManager.CheckFeatureValidity(FeatureCodes.ArmTemplates);

			var user = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);

			using (VConnectDataContext context = GetDataContext())
			{
				// The name must be unique among the subscription's private templates, but only for
				// non-admins; an admin can create a second template with a name already in use.
				if (!this.IsAdmin && context.IsResourceTemplateExists(input.Name, ResourceTemplateScopeType.Private, subscriptionId))
				{
					throw new System.Exception($"Could not create an armTemplate with the name '{input.Name}' because an armTemplate of this name already exists.");
				}

				// The template JSON is parsed here, before anything is stored. The parsed template
				// decides which parameters the stored definition holds, and a caller parameter
				// whose name is not in the template is dropped.
				Template template = Template.LoadFromJson(input.TemplateJson);
				var templateParamDefJson = ParamDefHelper.GetJson(GetArmTemplateMergedParameters(input.TemplateParameters, template));

				// A null user info gives a null owner id rather than failing. The new row's Id is
				// only read after SaveChanges, when the store has assigned it.
				ResourceTemplateData templateReference = context.AddResourceTemplate(input.Name, input.TemplateJson, ResourceTemplateType.AzureResourceManager, user?.UserId, templateParamDefJson, subscriptionId, ResourceTemplateScopeType.Private);
				context.SaveChanges();

				return templateReference.Id;
			}

		}

		[HttpPost]
		public async Task UpdateArmTemplate(string subscriptionId, long templateId, ArmTemplateInput input)
		{
			var user = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);

			using (VConnectDataContext context = GetDataContext())
			{
				// The update rebuilds the parameter definition from the new JSON in the same way
				// as create, so parameters removed from the template also leave the stored
				// definition.
				Template template = Template.LoadFromJson(input.TemplateJson);
				var templateParamDefJson = ParamDefHelper.GetJson(GetArmTemplateMergedParameters(input.TemplateParameters, template));

				ResourceTemplateData templateReference = context.UpdateResourceTemplate(templateId, input.Name, input.TemplateJson, ResourceTemplateType.AzureResourceManager, user?.UserId, templateParamDefJson, subscriptionId, ResourceTemplateScopeType.Private);
				context.SaveChanges();
			}
		}

		[HttpGet]
		public IEnumerable<string> ListRepositoryArmTemplatesCompanies(string subscriptionId, string companyNameContains = null)
		{
			using (VConnectDataContext context = GetDataContext())
			{
				var tableClient = GetRepositoryTable(context);
				var privateTemplatesFilter = BuildRepositoryFilter(context);

				TableQuery <DynamicTableEntity> query = new TableQuery<DynamicTableEntity>()
				{
					SelectColumns = new List<string> { "Company" }
				};

				// Note: at time of query date cannot currently perform distinct operations
				return tableClient.ExecuteQuery(query).ToList().Select(x => x.Properties["Company"].StringValue).Where(x => companyNameContains == null || x.ToLower().Contains(companyNameContains.ToLower())).Distinct();
			}
		}

		[HttpPost]
		public async Task<ResourceTemplateParamDef> CloneRepositoryArmTemplate(string subscriptionId, [FromBody]CloneRepoArmTemplateInput input)
		{
			using (VConnectDataContext context = GetDataContext())
			{
				var tableClient = GetRepositoryTable(context);
				var privateTemplatesFilter = BuildRepositoryFilter(context);

				// The query matches the company as PartitionKey, the resource name as RowKey and
				// the configured publisher. A row from another publisher is therefore reported as
				// not found.
				TableQuery<StoredTemplateDetailsTableEntity> query = new TableQuery<StoredTemplateDetailsTableEntity>().Where(TableQuery.CombineFilters(TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, input.Company), TableOperators.And,
																															  TableQuery.CombineFilters(TableQuery.GenerateFilterCondition("RowKey", QueryComparisons.Equal, input.ResourceName), TableOperators.And,
																															  privateTemplatesFilter)));

				var templateExists = tableClient.ExecuteQuery(query).ToList().FirstOrDefault();

				if (templateExists == null)
				{
					throw new SelbeLixOpError($"A template could not be found for the company : {input.Company} with the resourceName : {input.ResourceName}");
				}

				var userId = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current).UserId;

				// The stored definition is turned into a parameter list once. That list is stored
				// with the copy and is also handed back to the caller.
				var templateParamDefJson = templateExists.TemplateParametersDefinition != null ? ParamDefHelper.GetParametersList(templateExists.TemplateParametersDefinition) : null;

				using (VConnectDataContext vConnectContext = GetDataContext(true))
				{
					// The copy is named "Copy of", then the company, then the resource name. For
					// company "Contoso" and resource "web" that is "Copy of Contoso web". No
					// uniqueness check is made on this name.
					var templateReference = vConnectContext.AddResourceTemplate($"Copy of {templateExists.Company} {templateExists.ResourceName}", templateExists.TemplateJson, ResourceTemplateType.AzureResourceManager, userId, ParamDefHelper.GetJson(templateParamDefJson), subscriptionId, ResourceTemplateScopeType.Private, templateExists.Description);
					vConnectContext.SaveChanges();

					// Defaults are cleared only after GetJson has serialized the list for storage,
					// so the stored copy keeps its defaults while the caller receives the
					// parameters with empty defaults.
					templateParamDefJson?.ParameterDefinitions.ForEach(x => x.DefaultValue = null);
					return new ResourceTemplateParamDef { ResourceTemplateId = templateReference.Id, TemplateParameters = templateParamDefJson };
				}
			}
		}

		[HttpPost]
		public async Task<ResourceTemplateParamDef> CloneLocalShareArmTemplate(string subscriptionId, [FromBody]TemplateDetailsLocalShare input)
		{
			using (VConnectDataContext context = GetDataContext())
			{
				var privateTemplatesFilter = BuildRepositoryFilter(context);

				// The publisher filter is the only permission gate for a local share clone, and an
				// empty filter refuses the clone.
				if (string.IsNullOrEmpty(privateTemplatesFilter))
				{
					throw new SelbeLixOpError(GlbConstants.messageNoPermissionsToCloneLocalShareTemplate);
				}

				var userId = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current).UserId;

				// The template text and parameter definition come straight from the request body,
				// not from the share on disk.
				var templateParamDefJson = input.TemplateParametersDefinition != null ? ParamDefHelper.GetParametersList(input.TemplateParametersDefinition) : null;

				using (VConnectDataContext vConnectContext = GetDataContext(true))
				{
					var templateReference = vConnectContext.AddResourceTemplate($"Copy of {input.Company} {input.ResourceName}", input.TemplateJson, ResourceTemplateType.AzureResourceManager, userId, ParamDefHelper.GetJson(templateParamDefJson), subscriptionId, ResourceTemplateScopeType.Private, input.Description);
					vConnectContext.SaveChanges();

					templateParamDefJson?.ParameterDefinitions.ForEach(x => x.DefaultValue = null);
					return new ResourceTemplateParamDef { ResourceTemplateId = templateReference.Id, TemplateParameters = templateParamDefJson };
				}
			}
		}

		[HttpGet]
		public IEnumerable<StoredTemplateDetailsTableEntity> ListRepositoryArmTemplates(string subscriptionId, string templateType = null, string subCategory = null, string company = null, string userId = null, string templateNameContains = null, int top = 100)
		{
			using (VConnectDataContext context = GetDataContext())
			{
				var tableClient = GetRepositoryTable(context);
				var privateTemplatesFilter = BuildRepositoryFilter(context);

				// The filter starts as the publisher condition, and each optional argument that is
				// not null or empty is joined to it with And. With company "Contoso" only, the
				// result is the publisher condition And Company equal to "Contoso".
				string filterString = privateTemplatesFilter;

				if (!string.IsNullOrEmpty(subCategory))
				{
					string subCategoryQuery = TableQuery.GenerateFilterCondition("SubCategory", QueryComparisons.Equal, subCategory);
					filterString = TableQuery.CombineFilters(filterString, TableOperators.And, subCategoryQuery);
				}

				if (!string.IsNullOrEmpty(templateType))
				{
					string templateTypeQuery = TableQuery.GenerateFilterCondition("TemplateType", QueryComparisons.Equal, templateType);
					filterString = TableQuery.CombineFilters(filterString, TableOperators.And, templateTypeQuery);
				};

				if (!string.IsNullOrEmpty(company))
				{
					string companyQuery = TableQuery.GenerateFilterCondition("Company", QueryComparisons.Equal, company);
					filterString = TableQuery.CombineFilters(filterString, TableOperators.And, companyQuery);
				};

				if (!string.IsNullOrEmpty(userId))
				{
					string userIdQuery = TableQuery.GenerateFilterCondition("UserId", QueryComparisons.Equal, userId);
					filterString = TableQuery.CombineFilters(filterString, TableOperators.And, userIdQuery);
				};

				TableQuery<StoredTemplateDetailsTableEntity> query = new TableQuery<StoredTemplateDetailsTableEntity>().Where(filterString);
				// The name match runs in memory and ignores case, and Take(top) is applied after
				// it. With top = 100, at most 100 matching rows are returned, even when the server
				// returned more.
				return tableClient.ExecuteQuery(query).Where(x => templateNameContains == null || x.ResourceName.ToLower().Contains(templateNameContains.ToLower())).Take(top).ToList();
			}
		}

		private static string BuildRepositoryFilter(VConnectDataContext context)
		{
			// The publisher comes from the platform app setting, then the cloud configuration
			// setting, then the built-in default, in that order.
			var privateTemplatesPublisher = context.GetAppSetting(SettingTypeConstants.Platform, SettingNameConstants.AzurePrivateTemplatesPublisher)?.Value ?? CloudConfigurationManager.GetSetting(SettingNameConstants.AzurePrivateTemplatesPublisher) ?? GlbConstants.DefaultAzurePrivateTemplatesPublisher;
			return TableQuery.GenerateFilterCondition("Publisher", QueryComparisons.Equal, privateTemplatesPublisher);
		}

		private static string GetRepositorySettingValue(VConnectDataContext context)
		{
			// The directory name follows the same order: app setting, then cloud configuration,
			// then the default.
			var privateTemplatesDirname = context.GetAppSetting(SettingTypeConstants.Platform, SettingNameConstants.AzurePrivateTemplatesDirname)?.Value ?? CloudConfigurationManager.GetSetting(SettingNameConstants.AzurePrivateTemplatesDirname) ?? GlbConstants.DefaultAzurePrivateTemplatesDirname;
			return privateTemplatesDirname;
		}

		private static CloudTable GetRepositoryTable(VConnectDataContext context)
		{
			// Retrieve the storage account from the connection string.
			var azureStorageVmConfigStorageAccountConnectionString = context.GetAppSetting(SettingTypeConstants.Platform, SettingNameConstants.VmConfigAzureStorageAccountConnectionString)?.Value ?? CloudConfigurationManager.GetSetting(SettingNameConstants.VmConfigAzureStorageAccountConnectionString) ?? GlbConstants.DefaultVmConfigAzureStorageAccountConnectionString;

			// Both the connection string and the table name below use the app setting, cloud
			// configuration and default order. Parse throws when the resulting string is not a
			// valid storage connection string.
			CloudStorageAccount storageAccount = CloudStorageAccount.Parse(azureStorageVmConfigStorageAccountConnectionString);

			// Create the table client.
			CloudTableClient tableClient = storageAccount.CreateCloudTableClient();

			// Retrieve a reference to the table.
			var azureStorageTemplatesTableName = context.GetAppSetting(SettingTypeConstants.Platform, SettingNameConstants.ArmTemplatesAzureStorageTableName)?.Value ?? CloudConfigurationManager.GetSetting(SettingNameConstants.ArmTemplatesAzureStorageTableName) ?? GlbConstants.DefaultArmTemplatesAzureStorageTableName;
			// GetTableReference only builds a reference; the table is first reached when a query
			// runs.
			return tableClient.GetTableReference(azureStorageTemplatesTableName);
		}

		[HttpGet]
		public List<TemplateDetailsLocalShare> ListLocalShareArmTemplates()
		{
			using (VConnectDataContext context = GetDataContext())
			{
				// The share path has no configuration or default fallback; only the platform app
				// setting is read.
				var dir = new DirectoryInfo(context.GetAppSetting(SettingTypeConstants.Platform, SettingNameConstants.AzureTemplateRepositoryLocalSharePath).Value);
				List<TemplateDetailsLocalShare> templateDetails = new List<TemplateDetailsLocalShare>();
				if (!dir.Exists)
				{
					throw new SelbeLixOpError($"The folder does not exist.");
				}

				// Only the immediate subfolders are scanned. Files in the share root and folders
				// nested deeper are not read.
				foreach (var folder in dir.GetDirectories())
				{
					foreach (var scriptFile in folder.GetFiles("*.json"))
					{
						var templateData = File.ReadAllBytes(scriptFile.FullName);
						// Each .json file is read as the details of one template, and its own path
						// becomes the ScriptPath.
						var templateDetail = JsonConvert.DeserializeObject<TemplateDetailsLocalShare>(Encoding.UTF8.GetString(templateData));
						templateDetail.ScriptPath = scriptFile.FullName;
						// The folder's first .txt file supplies the template text. A folder with
						// two .json files and one .txt gives two entries with the same text, and a
						// .json file in a folder without a .txt is left out.
						var arm = folder.GetFiles("*.txt").FirstOrDefault();
						if (arm != null)
						{
							var armTemplateData = File.ReadAllBytes(arm.FullName);
							var armTemplateJson = Encoding.UTF8.GetString(armTemplateData);
							templateDetail.TemplateJson = armTemplateJson;
							templateDetail.TemplateType = ResourceTemplateType.PowershellScript;
							templateDetails.Add(templateDetail);
						}
					}
				}
				return templateDetails;
			}
		}

		[HttpGet]
		public List<ArmTemplateBasicInfo> ListTenantArmTemplates(string subscriptionId)
		{
			VConnectLicenseManager.CheckLicenseViolations();
			VConnectLicenseManager.CheckFeatureValidity(FeatureCodes.ArmTemplates);

			var user = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);

			using (VConnectDataContext context = GetDataContext())
			{
				List<ArmTemplateBasicInfo> armTemplates = new List<ArmTemplateBasicInfo>();

				foreach (ResourceTemplateData t in context.GetTenantResourceTemplates(ResourceTemplateType.AzureResourceManager, subscriptionId).ToList())
				{
					var par = t.TemplateParametersJson != null ? ParamDefHelper.GetParametersList(t.TemplateParametersJson) : null;

					if (par != null)
					{
						par = ParamDefHelper.CheckAndMergeParameters(par, null);
					}

					armTemplates.Add(new ArmTemplateBasicInfo
					{
						Name = t.Name,
						ResourceTemplateId = t.Id,
					});
				}

				return armTemplates;
			}
		}

		[HttpGet]
		public ArmTemplateOut GetTenantArmTemplate(string subscriptionId, long templateId)
		{
			VConnectLicenseManager.CheckLicenseViolations();
			VConnectLicenseManager.CheckFeatureValidity(FeatureCodes.ArmTemplates);

			using (VConnectDataContext context = GetDataContext())
			{
				// The lookup is scoped to the subscription as well as the id and type, so a
				// template of another tenant is not returned by id alone.
				ResourceTemplateData template = context.GetTenantResourceTemplate(ResourceTemplateType.AzureResourceManager, subscriptionId, templateId);

				// A template stored without a parameter definition returns null parameters.
				// Otherwise the list goes through CheckAndMergeParameters with no caller values.
				var par = template.TemplateParametersJson != null ? ParamDefHelper.GetParametersList(template.TemplateParametersJson) : null;

				if (par != null)
				{
					par = ParamDefHelper.CheckAndMergeParameters(par, null);
				}

				return new ArmTemplateOut
				{
					Name = template.Name,
					ResourceTemplateId = template.Id,
					TemplateJson = template.ResourceTemplateJson,
					TemplateParameters = par,
				};
			}
		}

		[HttpGet]
		public ParametersList GetArmTemplateParameters(string subscriptionId, long templateId)
		{
			using (var context = GetDataContext())
			{
				var template = context.GetTenantResourceTemplate(ResourceTemplateType.AzureResourceManager, subscriptionId, templateId);

				return CommonVirtualMachineService.GetArmTemplateParameters(template);
			}
		}

		[HttpGet]
		public async Task<ArmTemplateDeploymentCreationOptions> GetArmTemplateDeploymentCreationOptions(string subscriptionId, long resourceGroupId, int subscriptionConnectionId)
		{
			// The ids are only packed into the gateway's input type; the options themselves are
			// built by the API gateway.
			CreateArmTemplateDeploymentCreationOptionsInData input = new CreateArmTemplateDeploymentCreationOptionsInData()
			{
				SubscriptionIdUniqueReference = subscriptionId,
				ResourceGroupId = resourceGroupId,
				SubscriptionConnectionId = subscriptionConnectionId
			};

			ArmTemplateDeploymentCreationOptions options = await ApiClient.ApiGateway.ArmTemplateDeployemntOptionsAsync(input);
			return options;
		}

		[HttpPost]
		public async Task<DeploymentInfoOut> DeployArmTemplate(string subscriptionId, int connectionId, long resourceGroupId, string azureResourceGroupLocation, string deploymentName, DeployResourceTemplateInput input)
		{
			var user = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);
			// The group is looked up through the tenant's own resource group record. A group id
			// belonging to another subscription throws before anything is deployed.
			var resourceGroup = await this.InternalGetAzureResourceGroupAsync(subscriptionId, connectionId, resourceGroupId, user);
			// The location passed in by the caller is replaced by the Azure group's actual
			// location.
			azureResourceGroupLocation = resourceGroup.Location;

			DeploymentData deploymentInfo = await this.InternalDeployArmTemplate(subscriptionId, connectionId, resourceGroupId, azureResourceGroupLocation, deploymentName, input, user);

			return new DeploymentInfoOut(deploymentInfo);
		}

		/// <summary>
		/// Also called by the other DeployArmTemplate overload, which passes a null location and a
		/// tenant id in place of the connection id.
		/// </summary>
		public async Task<DeploymentData> InternalDeployArmTemplate(string subscriptionId, int connectionId, long resourceGroupId, string azureResourceGroupLocation, string deploymentName, DeployResourceTemplateInput input, ConnectedUserInfo userInfo)
		{
			using (var context = GetDataContext())
			{
				var vmTemplate = context.GetTenantResourceTemplate(ResourceTemplateType.AzureResourceManager, subscriptionId, input.ResourceTemplateId);

				var par = input.TemplateParameters;

				// With a stored definition, the caller's values are merged over the template's
				// defaults. Without one, the caller's parameters are used as given.
				if (vmTemplate.TemplateParametersJson != null)
				{
					var defaultParameters = ParamDefHelper.GetParametersList(vmTemplate.TemplateParametersJson);
					par = ParamDefHelper.CheckAndMergeParameters(defaultParameters, input.TemplateParameters);
				}

				// TemplateJson carries the serialized parameter list rather than the template
				// text. The connection id travels as SubscriptionId, and the deployment name
				// travels as ResourceGroupName.
				VirtualMachineActionInputData vmInput = new VirtualMachineActionInputData()
				{
					SubscriptionIdUniqueReference = subscriptionId,
					SubscriptionId = connectionId,
					ResourceGroupName = deploymentName,
					ResourceGroupId = resourceGroupId,
					RunAsynchronously = input.RunAsynchronously,
					ResourceGroupLocation = azureResourceGroupLocation,
					ResourceTemplateId = vmTemplate.Id,
					TemplateJson = ParamDefHelper.GetJson(par),
					UserInfo = userInfo
				};

				var vmCreationStateData = await ApiClient.ApiGateway.StartArmTemplateDeploymentInExistingResourceGroupAsync(vmInput);

				// The deployment record is loaded only for a synchronous run that did not fault.
				// An asynchronous or faulted run returns the gateway's state without it.
				if (!input.RunAsynchronously && vmCreationStateData.TaskStatus != TaskStatus.Faulted)
				{
					vmCreationStateData.Deployment = await context.GetDeploymentByDeploymentIdAsync(vmCreationStateData.DeploymentExecutionId.Value);
				}

				return vmCreationStateData;
			}
		}

		#endregion ArmTemplates
		#endregion COMMON
	}
}
