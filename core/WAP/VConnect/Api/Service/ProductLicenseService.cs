/*
 * Assembles the product feature list and the settings the portal reads, in one call to
 * GetEnabledFeatures. License features come from VConnectLicenseManager first; when it yields
 * none, only an expiration-days default is returned. Otherwise one repository stays open while the
 * backup and tenant VM creation sub-features are adjusted, expiry flags and a message are derived
 * from the license expiration, and fixed settings plus boolean app-setting flags are appended in
 * call order. The backup check opens a second repository of its own. Every failure leaves as
 * SelbeLixOpError.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Api.Service
{
	/// <summary>
	/// Passes the admin flag to AbstractService; the only state kept here is the repository
	/// factory.
	/// </summary>
	public class ProductLicenseService : AbstractService
	{
		/// <summary>
		/// Each method that reads data creates and disposes its own repository from this factory,
		/// so no repository outlives one call.
		/// </summary>
		private readonly IVConnectRepositoryFactory _repositoryFactory;

		public ProductLicenseService(IVConnectRepositoryFactory repositoryFactory, bool isAdmin)
			: base(isAdmin)
		{
			_repositoryFactory = repositoryFactory;
		}

		/// <summary>
		/// Builds the licensed feature set together with the portal settings the UI reads. Any
		/// failure is rethrown as SelbeLixOpError.
		/// </summary>
		public ProductFeatures GetEnabledFeatures()
		{
			ProductFeatures productFeatures = null;
			IAdditionalConfigSettings additionalConfigSettings = null;

			try
			{
				// Runs before any repository is opened; a failure here, including a failed type
				// initializer, becomes SelbeLixOpError at once.
				productFeatures = VConnectLicenseManager.GetProductFeatures(_repositoryFactory);
			}
			catch (TypeInitializationException ex)
			{
				// A TypeInitializationException message only names the type whose initializer
				// failed, so the inner exception's message is preferred.
				throw new SelbeLixOpError(ex.InnerException.Message ?? ex.Message);
			}
			catch (Exception ex)
			{
				throw new SelbeLixOpError(ex.Message);
			}

			// Without license features the method returns early with a single
			// ExpirationValidityDays setting at its default value; EnabledFeatures is left unset,
			// the repository is not read and none of the settings below are produced.
			if (productFeatures == null) // License is not valid or not available
			{
				return new ProductFeatures
						   {
							   ProductSettings = new List<ProductSetting>
                                   {
                                       new ProductSetting
                                       {
                                           Name = Constants.ExpirationValidityDays,
                                           Value = Constants.ExpirationValidityDaysDefault.ToString()
                                       }
                                   }
						   };
			}

			try
			{
				using (var repository = _repositoryFactory.Create())
				{
					var id = string.Empty;
					// ValidateLicense reports success as a bool and hands back a string through
					// id; that string becomes the LICENSE_EXPIRATION_MESSAGE setting unless
					// CreateMessage replaces it below.
					var licenseManager = VConnectLicenseManager.ValidateLicense(repository, out id);
					additionalConfigSettings = repository.GetAdditionalSettings();
					if (additionalConfigSettings != null)
					{
						// The feature is matched by name ignoring case. Its SubFeatures list is
						// replaced, not appended to, so it holds only what this block adds:
						// VMware, then Hyper-V, then the CommServe marker if a backup connection
						// qualifies.
						var backupFeature = productFeatures.EnabledFeatures.FirstOrDefault(f => Constants.FEATURE_AUTO_CLOUD_PROTECT.Equals(f.Name, StringComparison.CurrentCultureIgnoreCase));
						if (backupFeature != null)
						{
							backupFeature.SubFeatures = new List<string>();
							if (additionalConfigSettings.IsVMwareBackupsEnabled)
								backupFeature.SubFeatures.Add(Constants.FeatureAutoCloudProtectSubSetting.VMWARE);
							if (additionalConfigSettings.IsHyperVBackupsEnabled)
								backupFeature.SubFeatures.Add(Constants.FeatureAutoCloudProtectSubSetting.HYPER_V);
						
							// Must run after SubFeatures is set, because it reads and extends that
							// list.
							this.CheckForCommServeBackupEnabled(backupFeature);
						}
					}

					// When tenant VM creation is disabled, the matching feature gets a single
					// sub-feature marking it disabled, replacing any it had; if no feature has
					// that name, nothing changes.
					if (repository.IsDisableTenantVMCreation())
					{
						var tenantVMCreationDisabledFeature =
							productFeatures.EnabledFeatures.FirstOrDefault(p =>
																		   	p.Name.Equals(
																				ProductFeatureConstants.TENANT_VM_CREATION,
																					StringComparison.CurrentCultureIgnoreCase));

						if (tenantVMCreationDisabledFeature != null)
							tenantVMCreationDisabledFeature.SubFeatures = new List<string> { ProductFeatureConstants.TENANT_VM_CREATION_DISABLED };
					}

					// Reads the connected user from the current request's items, so this needs an
					// HTTP request context; without one the access throws and surfaces as
					// SelbeLixOpError.
					var ConnectedUserInfo =
						(ConnectedUserInfo)HttpContext.Current.Items[Constants.ConnectedUserInfo];
					var subscriptionsRepo = new SubscriptionsRepository(repository);
					var adminSubscriptions = subscriptionsRepo.GetAdminSubscriptionsForUser(ConnectedUserInfo);

					var isExpired = IsExpired(productFeatures.Expiration);
					var isAboutToExpire = IsToExpire(productFeatures.Expiration);
					var isLicenseExpired = VConnectLicenseManager.IsLicenseExpired();
					// True when the license validated or counts as about to expire, and this is
					// the value the HAS_LICENSE_EXPIRED setting carries.
					var isValidationSuccess = licenseManager || isAboutToExpire;

					// Only a time-bound license with seven or fewer whole days left, negative
					// counts included, gets a generated message; all others keep the string from
					// ValidateLicense.
					if (isAboutToExpire)
					{
						id = CreateMessage(productFeatures, isLicenseExpired);
					}

					var appSettingDatas =
						repository.AppSettings.Where(formatting => formatting.Group != "formatting");
					// Ten fixed settings are built here: three memory slider values, the admin
					// subscriptions joined with commas (two entries become "first,second", none
					// gives an empty string), a LICENSE_EXPIRATION_DATE that is always
					// ExpirationCheckNone, and the flags and message computed above, bools written
					// as "True" or "False".
					var productSettings = new List<ProductSetting>
											  {
												  new ProductSetting
													  {
														  // Increment and minimum hand the matching
														  // app-setting row, or null when the key is absent,
														  // to the repository, which turns it into the number;
														  // the maximum comes from the repository without a
														  // row.
														  Name = Constants.ALLOWED_VM_MEMORY_SLIDER_INCREMENT_VALUE,
														  Value = repository.GetMemorySliderIncrementValue(appSettingDatas.ToList().FirstOrDefault(s => s.Key == Constants.ALLOWED_VM_MEMORY_SLIDER_INCREMENT_VALUE)).ToString()
													  },
												  new ProductSetting
													  {
														  Name = Constants.ALLOWED_VM_MEMORY_SLIDER_MAX_VALUE,
														  Value =repository.GetMemorySliderMaximumValue().ToString()
													  },
												  new ProductSetting
													  {
														  Name = Constants.ALLOWED_VM_MEMORY_SLIDER_MIN_VALUE,
														  Value = repository.GetMemorySliderMinimumValue(appSettingDatas.ToList().FirstOrDefault(s => s.Key == Constants.ALLOWED_VM_MEMORY_SLIDER_MIN_VALUE)).ToString()
													  },
												  new ProductSetting
													  {
														  Name = Constants.ADMIN_SUBSCRIPTIONS,
														  Value = string.Join(",", adminSubscriptions)
													  },
												  new ProductSetting
													  {
														  Name = Constants.LICENSE_EXPIRATION_DATE,
														  Value = Constants.ExpirationCheckNone
													  },
												  new ProductSetting
													  {
														  Name = Constants.EXPIRATION_SETTING_EXPIRED,
														  Value = isExpired.ToString()
													  },
												  new ProductSetting
													  {
														  Name = Constants.HAS_LICENSE_EXPIRED,
														  Value = (isValidationSuccess).ToString()
													  },
												  new ProductSetting
													  {
														  Name = Constants.LICENSE_EXPIRATION_MESSAGE,
														  Value = id
													  },
												  new ProductSetting
													  {
														  Name = Constants.IsLicenseExpired,
														  Value = isLicenseExpired.ToString()
													  },
												  new ProductSetting
													  {
														  Name = Constants.IS_LICENSE_VALID,
														  Value = licenseManager.ToString()
													  }
											  };

					// Each call appends one setting named after its key. A key missing from the
					// app settings makes FirstOrDefault return null, and reading Value then
					// throws, which turns into SelbeLixOpError.
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas, Constants
																								  .
																								  SHOW_ALL_PRODUCT_LOGOS_ON_APPLIANCE_TOP_MENU_BAR);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas, Constants
																								  .
																								  USE_SELBELIX_LOGO_ON_APPLIANCE);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas, Constants
																								  .
																								  USE_SELBELIX_LOGO_FOR_INSTALLED_PLATFORM_IF_ONLY_ONE_PLATFORM_IS_INSTALLED
					);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas, Constants
																								  .
																								  DisableUnsupportedFeatures);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas, Constants.ENABLE_ADVANCE_FEATURES);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas, Constants.HIDE_UNSUPPORTED_INFORMATION);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas, Constants.DISABLE_CLOUD_AGGREGATION);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas,
						Constants.UNSUPPORTED_FEATURES_DISABLED_ON_FAILED_VALIDATION);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas,
						Constants.UNSUPPORTED_FEATURES_DISABLED_ON_EXPIRATION);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas,
						Constants.IS_BACKUP_INTEGRATION_ENABLED);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas,
						Constants.ALLOW_ALTERNATE_DATA_CENTER);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas,
						Constants.IS_LAUNCH_FROM_SERVICE_PLANS_VM_ENABLED);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas,
						Constants.ALLOW_PARTIAL_TEMPLATE_SELECTION);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas,
						Constants.ENABLE_NONCLOUD_INFRASTRUCTURE_SHOWBACK);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas,
						Constants.DISABLE_CERTIFICATE_VALIDATION);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas,
						Constants.IS_BACKUP_INTEGRATION_FOR_HOST_PLATFORM_ENABLED);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas,
						Constants.IsUseSubscriptionNameForLaunchingVM);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas, Constants.IsAllowFilterVsphereSubscriptions);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas, Constants.ADD_SAME_LAUNCH_VM_SUBSCRIPTION_NAME);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas,
						Constants.DisableRegisterOrchestratorToStack);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas,
						Constants.HIDEWARNINGWHENFIERWALLNOTENABLED);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas,
						Constants.SHOWTENANTRANDSTORAGEQLIST);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas,
						Constants.SHOWQUOTAWARNINGLEVEL);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas,
						Constants.VCAG_HA_SERVICE_CONFIGURED);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas,
						Constants.ENABLE_EMPTY_ADD_VDISK_FLOW);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas,
						Constants.SHOW_ERROR_CLOUDCONNECTION_DEPLOYEMENT_FAILURE);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas,
						Constants.ENABLE_GCP_PRICING_XML);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas,
						Constants.IS_METERING_ENABLED);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas,
						Constants.ENABLE_AWS_DEFAULT_POLICY_VALIDATION);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas,
						Constants.DISABLE_ADVANCED_PROTECTION_INPUT_OPTIONS
					);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas,
						Constants.DisableTenantGroupVMListSyncOnTemplateCreation);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas,
						Constants.EnableCDRPagination);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas,
						Constants.DISABLE_FAASPOLICY_MENU);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas,
						Constants.DISABLE_UPDATE_NOTIFICATION);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas,
						Constants.ENABLEINSTANCEINFO);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas,
						Constants.HIDE_PROTECTION_SECURITYGROUP_FOR_NON_DEFAULT_VPC);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas,
						Constants.DISABLE_RESTORE_TO_DIFFERENT_REGION);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas,
						Constants.IS_OPTIONAL_LOADING_ENABLED);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas,
						Constants.ENABLE_CUSTOM_PRIVATEKEY_INPUT_DEFAULT_VALUE);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas,
						Constants.DEFAULT_USE_SUBSCRIPTIONNAME_IN_DRFIREWALL);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas,
						Constants.DISABLE_INCLUDE_ALL_DISKS_AND_NIC);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas,
						Constants.HIDE_VMINFO_FROM_POLICY_PAGE);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas,
						Constants.IS_LEGACY_AUTH);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas,
						Constants.ENABLE_WAP_UPDATE_NOTIFICATION);
					ConvertSettingsValueToBool(productSettings, repository, appSettingDatas,
						Constants.DISABLE_ALL_REST_SERVICES);
					 // Last flag; the flags reach the output after the ten fixed settings, in
					 // exactly this call order.
					 ConvertSettingsValueToBool(productSettings, repository, appSettingDatas,
						Constants.DISABLE_OLD_STACKTAB_OPERATIONS);

					// Appends after whatever settings the license manager already placed in
					// ProductFeatures, so that list must be non-null at this point.
					productFeatures.ProductSettings.AddRange(productSettings);
				}
			}
			catch (Exception ex)
			{
				// Any failure in the repository block, including the HTTP context read, leaves as
				// SelbeLixOpError built from the exception's message, and the partly adjusted
				// productFeatures is not returned.
				throw new SelbeLixOpError(ex.Message, ex.Message);
			}

			return productFeatures;
		}

		/// <summary>
		/// For an expired license the deadline is Expiration plus ExpiryBufferPeriod days: expired
		/// ten days ago with a 30-day buffer gives a date 20 days ahead, written with
		/// ToShortDateString in the current culture into the expired message; once that deadline
		/// has passed, the fixed after-buffer message is used. Otherwise the whole days left choose
		/// the text: 0 gives the expires-today message, 5 gives the expires-in message formatted
		/// with 5.
		/// </summary>
		private string CreateMessage(ProductFeatures productFeatures, bool isLicenseExpired)
		{
			var message = string.Empty;
			var bufferDays = productFeatures.ExpiryBufferPeriod;
			if (isLicenseExpired)
			{
				var expirationDate = productFeatures.Expiration.AddDays(bufferDays).ToShortDateString();
				if (productFeatures.Expiration.AddDays(bufferDays) > DateTime.UtcNow)
				{
					message = string.Format(Constants.EXPIRATION_MESSAGE_LICENSE_EXPIRED, expirationDate);
				}
				else
				{
					message = Constants.EXPIRATION_MESSAGE_LICENSE_EXPIRED_AFTER_BUFFER_PERIOD;
				}

				return message;
			}

			int days = GetDaysLeftToExpireLicense(productFeatures.Expiration);

			if (days == 0)
			{
				message = Constants.EXPIRATION_MESSAGE_LICENSE_EXPIRES_TODAY;
			}
			else
			{
				message = string.Format(Constants.EXPIRATION_MESSAGE_LICENSE_EXPIRES_IN, days);
			}

			return message;
		}

		/// <summary>
		/// Looks up the raw value by exact key in the query, lets the repository turn it into a
		/// bool, and stores that bool's text ("True" or "False") under the same name, which
		/// GetBoolSetting can parse later.
		/// </summary>
		private void ConvertSettingsValueToBool(List<ProductSetting> productSettings, IVConnectRepository repository,
			IQueryable<AppSettingData> appSettingDatas, string settingName)
		{
			var settingValue = appSettingDatas.FirstOrDefault(p => p.Key == settingName).Value;
			settingValue = repository.ConvertAppSettingValueToBool(settingValue).ToString();
			var productSetting = new ProductSetting
									 {
										 Name = settingName,
										 Value = settingValue
									 };

			productSettings.Add(productSetting);
		}

		/// <summary>
		/// Only trial licenses can count as expired here; any other license gives false. A trial
		/// already reported expired gives true; otherwise the result is true only when the whole
		/// days left lie between 0 and ExpirationValidityDaysDefault inclusive, so a negative count
		/// or one above that range gives false.
		/// </summary>
		private static bool IsExpired(DateTime date)
		{
			if (!VConnectLicenseManager.IsTrialLicense())
				return false;

			if (VConnectLicenseManager.IsLicenseExpired())
				return true;

			int days = GetDaysLeftToExpireLicense(date);
			return days >= 0 && days <= Constants.ExpirationValidityDaysDefault;
		}

		/// <summary>
		/// Only time-bound licenses qualify. Any whole-day count of 7 or less passes, negative ones
		/// included: 3 days left or 2 days past both give true, while 8 days left gives false.
		/// </summary>
		private static bool IsToExpire(DateTime date)
		{
			if (!VConnectLicenseManager.IsTimeBoundLicense())
				return false;

			int days = GetDaysLeftToExpireLicense(date);
			return days <= 7;
		}

		/// <summary>
		/// TimeSpan.Days truncates toward zero against the current UTC time: 36 hours ahead gives
		/// 1, 12 hours ahead or 12 hours past both give 0, and 36 hours past gives -1.
		/// </summary>
		private static int GetDaysLeftToExpireLicense(DateTime licenseExpirationDate)
		{
			return (licenseExpirationDate - DateTime.UtcNow).Days;
		}

		/// <summary>
		/// Uses its own repository, separate from the caller's open one. Only connections of the
		/// two CommVault platform types are loaded; the first whose BackupSettings has both Hyper-V
		/// and VM cloud backups enabled adds the CommServe marker, and the check at the top of each
		/// pass ends the loop once the marker is present, so it is added at most once.
		/// </summary>
		private void CheckForCommServeBackupEnabled(ProductFeature backupFeature)
		{
			using (var repository = _repositoryFactory.Create())
			{
				var platformConnections = repository.PlatformConnections.Where(p => (int)p.ConnectionType == (int)PlatformType.CommVaultBackupOnly || (int)p.ConnectionType == (int)PlatformType.CommVaultParentPlatform).ToList();
				foreach (var connection in platformConnections)
				{
					if (
								backupFeature.SubFeatures.Contains(
									Constants.FeatureAutoCloudProtectSubSetting.COMMSERVE_HYPER_V_VMWARE))
					{
						break;
					}

					var backupSetting = new BackupSettings(connection);
					if (backupSetting.IsHyperVBackupsEnabled && backupSetting.IsVMCloudBackupsEnabled)
					{
						backupFeature.SubFeatures.Add(Constants.FeatureAutoCloudProtectSubSetting.COMMSERVE_HYPER_V_VMWARE);
					}
				}
			}
		}
	}
}
