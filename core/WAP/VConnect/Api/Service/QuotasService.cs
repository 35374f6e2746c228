/*
 * Manages named quota plans, each stored as a list of named settings holding JSON, and turns one
 * or more plans into a flat key/value list of settings. Each public method takes a new repository
 * from the factory inside a using block and wraps it in a QuotasRepository for lookups and writes.
 * AddQuota and UpdateQuota both build their settings through GetQuotaSettelmentData, so the
 * setting names they write are the ones GetQuotaOut and GetQuotaSettings read back.
 * CreateOrUpdateQuota looks up the name in one repository, then calls AddQuota or UpdateQuota,
 * each of which opens its own. GetQuotaSettings merges connections, permissions and values across
 * plans, and the earliest plan wins for each key.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Api.Data.Quota;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.Quota;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.WAP.VConnect.Api.Service
{
    /// <summary>
    /// The admin flag is only handed to the base constructor; nothing in this class reads it.
    /// </summary>
    public class QuotasService : AbstractService
    {
        /// <summary>
        /// No repository is kept in a field; each call creates one from this factory and disposes
        /// it before returning.
        /// </summary>
        private readonly IVConnectRepositoryFactory repositoryFactory;

        public QuotasService(IVConnectRepositoryFactory repositoryFactory, bool isAdmin) : base(isAdmin)
        {
            this.repositoryFactory = repositoryFactory;
        }

        /// <summary>
        /// Every stored record is mapped through GetQuotaOut in the order the repository returns
        /// them; an empty store gives an empty list.
        /// </summary>
        public List<QuotaOut> GetQuotas()
        {
            using (var repository = repositoryFactory.Create())
            {
                var quotasRepo = new QuotasRepository(repository);
                var quotaDataList = quotasRepo.GetQuotas();
                List<QuotaOut> quotaOutputList = new List<QuotaOut>();
                foreach (var quotaData in quotaDataList)
                {
                    var quotaOutput = GetQuotaOut(quotaData);
                    quotaOutputList.Add(quotaOutput);
                }
                return quotaOutputList;
            }
        }

        public QuotaOut GetQuotaByName(string quotaName)
        {
            using (var repository = repositoryFactory.Create())
            {
                var quotaDataOutput = new QuotasRepository(repository).GetQuotaByName(quotaName);
                // An unknown name is not found: null, as the repository answers.
                return quotaDataOutput == null ? null : GetQuotaOut(quotaDataOutput);
            }
        }

        /// <summary>
        /// Builds the read model from the record's settings by name. ConnectionIds and QuotaValues
        /// are always deserialized. Networks, backups and tenant operations are deserialized only
        /// when their setting exists; otherwise those properties keep QuotaOut's defaults. AddQuota
        /// and UpdateQuota return through ToQuotaOut instead, a separate mapping from this one.
        /// </summary>
        private static QuotaOut GetQuotaOut(QuotaData quotaData)
        {
            QuotaOut quotaOutput = new QuotaOut();
            quotaOutput.Id = quotaData.Id;
            quotaOutput.Name = quotaData.Name;
            quotaOutput.ConnectionIds = JsonConvert.DeserializeObject<List<int>>(quotaData.GetSettingValueIfExists(CommonFiledNames.ConnectionIds));
            var networkSetting = quotaData.GetSettingValueIfExists(CommonFiledNames.ConnectionNetworks);

            if (networkSetting != null)
            {
                quotaOutput.ConnectionNetworks = JsonConvert.DeserializeObject<List<ConnectionNetworks>>(networkSetting);
            }

            var backupSetting = quotaData.GetSettingValueIfExists(CommonFiledNames.ConnectionBackups);
            if (backupSetting != null)
            {
                quotaOutput.ConnectionBackups = JsonConvert.DeserializeObject<List<ConnectionBackups>>(backupSetting);
            }

            quotaOutput.QuotaValues = JsonConvert.DeserializeObject<List<QuotaValueOut>>(quotaData.GetSettingValueIfExists(CommonFiledNames.QuotaValues));
            var tenantOperations = quotaData.GetSettingValueIfExists(CommonFiledNames.TenantOperations);
            if (tenantOperations != null)
            {
                quotaOutput.TenantOperations = JsonConvert.DeserializeObject<List<SubscriptionPermissionQuotaIn>>(tenantOperations);
            }

            return quotaOutput;
        }

        /// <summary>
        /// Creates a new record with Version "1" and the local time as CreatedDate. Nothing here
        /// checks for an existing plan of the same name; CreateOrUpdateQuota is the path that looks
        /// first. The result comes from what the repository's AddQuota returns.
        /// </summary>
        public QuotaOut AddQuota(QuotaIn quotaIn)
        {
            using (var repository = repositoryFactory.Create())
            {
                QuotasRepository quotasRepo = new QuotasRepository(repository);
                List< QuotaSettingData > quotaSettings = GetQuotaSettelmentData(quotaIn);

                QuotaData quotaData = new QuotaData
                {
                    Name = quotaIn.Name,
                    Version = "1",

                    QuotaSettings = quotaSettings,
                    CreatedDate = DateTime.Now
                };

                var quotaDataResult = quotasRepo.AddQuota(quotaData);
                return quotaDataResult.ToQuotaOut();
            }
        }

        /// <summary>
        /// The name is the lookup key, so assigning it again does not change it. The whole settings
        /// list is replaced, so a setting missing from the input, such as a null TenantOperations,
        /// is dropped rather than kept. Version and CreatedDate are left as stored, and SaveChanges
        /// persists the modified record.
        /// </summary>
        public QuotaOut UpdateQuota(QuotaIn quotaIn)
        {
            using (var repository = repositoryFactory.Create())
            {
                QuotasRepository quotasRepo = new QuotasRepository(repository);
                var quotaData = quotasRepo.GetQuotaByName(quotaIn.Name);
                quotaData.Name = quotaIn.Name;
                quotaData.UpdatedDate = DateTime.Now;
                quotaData.QuotaSettings = GetQuotaSettelmentData(quotaIn);
                quotasRepo.SaveChanges();

                return quotaData.ToQuotaOut();
            }
        }

        public void DeleteQuota(string quotaName)
        {
            using (var repository = repositoryFactory.Create())
            {
                // The repository is cast to the data context to query Quotas and
                // SubscriptionQuotas directly.
                var dataContext = (IVConnectDataContext)repository;
                var quotaDataOutput = dataContext.Quotas.FirstOrDefault(p => p.Name == quotaName);
                var quotasRepo = new QuotasRepository(repository);
                // A plan linked to any subscription is not deleted; the InvalidOperationException
                // leaves it in place.
                if (dataContext.SubscriptionQuotas.Any(p => p.QuotaId == quotaDataOutput.Id))
                {
                    throw new InvalidOperationException(Resources.Quota_Subscription_Error);
                }
                quotasRepo.DeleteQuota(quotaDataOutput);
            }
        }

        /// <summary>
        /// Always writes the four settings ConnectionIds, ConnectionNetworks, ConnectionBackups and
        /// QuotaValues, even when an input value is null. TenantOperations is written only when
        /// given. Its absence is what makes GetQuotaSettings fall back to its all-allowed
        /// permission list.
        /// </summary>
        private static List<QuotaSettingData> GetQuotaSettelmentData(QuotaIn quotaIn)
        {
            var quotaSettingDatas = new List<QuotaSettingData>();
            quotaSettingDatas.Add(QuotaSettingData.Create(CommonFiledNames.ConnectionIds, quotaIn.ConnectionIds));
            quotaSettingDatas.Add(QuotaSettingData.Create(CommonFiledNames.ConnectionNetworks, quotaIn.ConnectionNetworks));
            quotaSettingDatas.Add(QuotaSettingData.Create(CommonFiledNames.ConnectionBackups, quotaIn.ConnectionBackups));
            quotaSettingDatas.Add(QuotaSettingData.Create(CommonFiledNames.QuotaValues, quotaIn.QuotaValues));
            if (quotaIn.TenantOperations != null)
            {
                quotaSettingDatas.Add(QuotaSettingData.Create(CommonFiledNames.TenantOperations, quotaIn.TenantOperations));
            }
            return quotaSettingDatas;
        }

        /// <summary>
        /// The lookup repository is disposed before the branch, so the existence check and the
        /// write happen in separate repositories.
        /// </summary>
        public QuotaOut CreateOrUpdateQuota(QuotaIn input)
        {
            QuotaData dbQuota;
            using (var repository = repositoryFactory.Create())
            {
                var quotasRepo = new QuotasRepository(repository);
                dbQuota = quotasRepo.GetQuotaByName(input.Name);
            }
            if (dbQuota == null)
            {
                return AddQuota(input);
            }
            else
            {
                return UpdateQuota(input);
            }
        }

        /// <summary>
        /// get the quota settings for given quota ids.
        /// </summary>
        /// <param name="quotaIds"></param>
        public List<QuotaSetting> GetQuotaSettings(int[] quotaIds)
        {
            // Any exception is written to the event log and then thrown again to the caller.
            try
            {
                // These three lists gather entries from every plan; duplicates are removed only
                // after the loop.
                var apiPermissions = new List<SubscriptionPermissionQuotaIn>();

                var quotaSettings = new List<QuotaSetting>();
                var connectionDetailedInfos = new List<ConnectionDetailedInfo>();

                using (var repository = repositoryFactory.Create())
                {
                    foreach (var quotaId in quotaIds)
                    {
                        var quotasRepo = new QuotasRepository(repository);
                        // QuotaSettings is the list of named setting rows; each row's ValueJson
                        // holds that setting's JSON.
                        var quotaSettingJson = quotasRepo.GetQuotaById(quotaId).QuotaSettings;

                        var connectionIds = GetListFromDBObjectList<int>(quotaSettingJson, CommonFiledNames.ConnectionIds);
                        var connectionNetworks = GetListFromDBObjectList<ConnectionNetworks>(quotaSettingJson, CommonFiledNames.ConnectionNetworks);
                        var connectionBackups = GetListFromDBObjectList<ConnectionBackups>(quotaSettingJson, CommonFiledNames.ConnectionBackups);

                        // The platform connections are re-read for every plan;
                        // GetDetailedConnectionInfo needs them to resolve each connection id to a
                        // name and type. A connection removed since the plan was saved is left out.
                        var connections = repository.GetPlatformConnections().ToList();
                        // Ids are kept in stored order and filtered against live connections. For
                        // example, if a plan stores ids [3, 7] and only connection 3 exists, one
                        // detailed info is produced, for 3.
                        var connectionDetailedInfo = connectionIds.Where(connectionId => connections.Any(p => p.ConnectionId == connectionId)).Select(connectionId =>
                            GetDetailedConnectionInfo(connectionId, connections, connectionNetworks, connectionBackups)).ToList();
                        connectionDetailedInfos.AddRange(connectionDetailedInfo);

                        List<SubscriptionPermissionQuotaIn> quotaPermissions;
                        // A plan with a TenantOperations setting uses exactly what is stored, even
                        // when that setting's JSON is empty and so gives no permissions. A plan
                        // without the setting gets all seven permissions, each allowed.
                        if (quotaSettingJson.Any(p => p.Name == CommonFiledNames.TenantOperations))
                        {
                            quotaPermissions = GetListFromDBObjectList<SubscriptionPermissionQuotaIn>(quotaSettingJson, CommonFiledNames.TenantOperations);
                        }
                        else
                        {
                            quotaPermissions = new List<SubscriptionPermissionQuotaIn>()
                            {
                                new SubscriptionPermissionQuotaIn()
                                {
                                    PermissionName=PermissionName.WindowsVM,IsAllowed=true},
                                new SubscriptionPermissionQuotaIn()
                                {
                                    PermissionName= PermissionName.LinuxVM,IsAllowed=true},
                                new SubscriptionPermissionQuotaIn()
                                {
                                    PermissionName= PermissionName.VirtualMachine,IsAllowed=true},
                                new SubscriptionPermissionQuotaIn()
                                {
                                    PermissionName= PermissionName.Disk,IsAllowed=true },
                                new SubscriptionPermissionQuotaIn()
                                {
                                    PermissionName= PermissionName.IP,IsAllowed=true},
                                new SubscriptionPermissionQuotaIn()
                                {
                                    PermissionName= PermissionName.Subnet,IsAllowed=true},
                                new SubscriptionPermissionQuotaIn()
                                {
                                    PermissionName= PermissionName.VNet,IsAllowed=true}
                            };
                        }
                        // Permissions from later plans are appended; for a repeated permission
                        // name, the first plan's entry is kept after the loop.
                        apiPermissions.AddRange(quotaPermissions);

                        var quotaValues = GetListFromDBObjectList<QuotaValueIn>(quotaSettingJson, CommonFiledNames.QuotaValues);

                        var quotaKeyMap = Constants.QuotaSettingsMap;

                        List<QuotaSetting> currentQuotaSettings = new List<QuotaSetting>();

                        // Each stored value becomes a QuotaSetting whose key comes from the map by
                        // value id, with the value converted to text.
                        foreach (var quotaValue in quotaValues)
                        {
                            currentQuotaSettings.Add(new QuotaSetting()
                            {
                                Key = quotaKeyMap[quotaValue.Id],
                                Value = quotaValue.Value.ToString()
                            });
                        }

                        // A default is added only when this plan's own values lack that key, so
                        // every plan supplies the full set. Because the merge keeps the first
                        // entry per key, order matters. With plans A then B, where A stores
                        // StorageQuotaInGB 100 and B stores 200, the result is 100. If A lacks
                        // that key, A's default "-1" comes first and B's 200 is dropped.
                        AddSettingKey(currentQuotaSettings,AzurePropertyKeys.StorageQuotaInGB, "-1");
                        AddSettingKey(currentQuotaSettings, AzurePropertyKeys.AzureVMDiskDefaultSizeInGB, "1023");
                        AddSettingKey(currentQuotaSettings, AzurePropertyKeys.AzureMaxIPCount, "-1");
                        AddSettingKey(currentQuotaSettings, AzurePropertyKeys.AzureMaxVNetCount, "-1");
                        AddSettingKey(currentQuotaSettings, AzurePropertyKeys.AzureMaxSubnetCount, "-1");

                        quotaSettings.AddRange(currentQuotaSettings);
                    }

                    // Duplicates are removed only after all plans are read, so the first plan in
                    // quotaIds wins for each connection id, permission name and setting key.
                    connectionDetailedInfos = RemoveDuplicateConnectionDetailedInfos(connectionDetailedInfos);
                    apiPermissions = RemoveDuplicateSubscriptionPermissionQuotaIn(apiPermissions);
                    quotaSettings = RemoveDuplicateQuotaSettings(quotaSettings);

                    string connDataStore = JsonConvert.SerializeObject(connectionDetailedInfos as List<ConnectionDetailedInfo>);
                    string permissions = JsonConvert.SerializeObject(apiPermissions);

                    // These two aggregate entries are added after duplicate removal, so it does
                    // not touch them and they come last. Their values are the merged permissions
                    // and connection details as JSON.
                    quotaSettings.Add(new QuotaSetting() { Key = Constants.QuotaSettingsMap[Constants.TenantOperations], Value = permissions });
                    quotaSettings.Add(new QuotaSetting() { Key = Constants.QuotaSettingsMap[Constants.ConnectionDetails], Value = connDataStore });
                }
                return quotaSettings;
            }
            catch (Exception ex)
            {
                SelbeLix.WAP.Common.EventLogLogger.LogError(ex.ToString());
                throw ex;
            }
        }


        private List<SubscriptionPermissionQuotaIn> RemoveDuplicateSubscriptionPermissionQuotaIn(List<SubscriptionPermissionQuotaIn> apiPerSubPermList)
        {
            // LINQ GroupBy keeps groups in order of first appearance, and a group is never empty,
            // so FirstOrDefault takes the earliest entry and never gives null.
            return apiPerSubPermList.GroupBy(p => p.PermissionName).Select(p => p.FirstOrDefault()).ToList();
        }

        private List<QuotaSetting> RemoveDuplicateQuotaSettings(List<QuotaSetting> quotaSettingList)
        {
            return quotaSettingList.GroupBy(p => p.Key).Select(p => p.FirstOrDefault()).ToList();
        }

        private List<ConnectionDetailedInfo> RemoveDuplicateConnectionDetailedInfos(List<ConnectionDetailedInfo> connInfos)
        {
            return connInfos.GroupBy(p => p.ConnectionId).Select(p => p.FirstOrDefault()).ToList();
        }

        /// <summary>
        /// Adds the key with the given value unless an entry with an equal key, compared with
        /// ordinal == string equality, is already present. It changes the list in place.
        /// </summary>
        private void AddSettingKey(List<QuotaSetting> currentQuotaSettings, string keyName, string value)
        {
            
            if( currentQuotaSettings.Any(p=>p.Key == keyName))
            {
                return;
            }
            currentQuotaSettings.Add(new QuotaSetting()
            {
                Key = keyName,
                Value = value
            });
        }

        /// <summary>
        /// Networks and backups are looked up by connection id in the plan's stored lists; when a
        /// connection has no entry, those fields are left null.
        /// </summary>
        private ConnectionDetailedInfo GetDetailedConnectionInfo(int quotaConnection, List<IConnectionData> realConnections, List<ConnectionNetworks> dbConnNetworks, List<ConnectionBackups> dbConnBackups)
        {

            // The caller passes only ids of existing platform connections.
            var connection = realConnections.FirstOrDefault(p => p.ConnectionId == quotaConnection);
            var networks = dbConnNetworks.FirstOrDefault(p => p.ConnectionId == quotaConnection);
            var backups = dbConnBackups.FirstOrDefault(p => p.ConnectionId == quotaConnection);

            var detailedInfo = new ConnectionDetailedInfo()
            {
                ConnectionId = quotaConnection,
                ConnectionName = connection.ConnectionName,
                ConnectionType = connection.ConnectionType,
                Networks = networks?.Networks,
                BackupConnections = backups?.Backups
            };

            // True only for a non-empty backup list. A null Backups makes the ?. comparison
            // compare null with 0, which is false, and an empty list gives a count of 0.
            detailedInfo.IsBackupEnabled = (backups != null && backups.Backups?.Count() > 0);

            return detailedInfo;
        }

        /// <summary>
        /// Returns a new list on each call; the caller's list is only read, taking the first
        /// setting whose name matches.
        /// </summary>
        private List<T> GetListFromDBObjectList<T>(List<QuotaSettingData> dbObject, string fileldName)
        {
            // A missing setting, or one with empty or null JSON, gives an empty list, so callers
            // can enumerate without a null check.
            string dbValueString = dbObject.FirstOrDefault(p => p.Name == fileldName)?.ValueJson;
            if (string.IsNullOrEmpty(dbValueString))
            {
                return new List<T>();
            }
            // Stored JSON "null" deserializes to null, which also becomes an empty list.
            return JsonConvert.DeserializeObject<List<T>>(dbValueString) ?? new List<T>();
        }
    }
}
