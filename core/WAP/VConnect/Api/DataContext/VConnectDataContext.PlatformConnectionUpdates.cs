/*
 * Updates stored platform connection records and reads or replaces single JSON-valued custom
 * properties on them, all through this data context. An update loads the record by ConnectionId
 * and checks a changed name for uniqueness within its type. It then copies the common flags and,
 * per connection type, casts the request to its concrete class, fills blank fields from the stored
 * values and serializes the request back into CustomPropertiesString. Spf, Azure and VCenter
 * updates first check that their required operation template files can be found on disk. The
 * network and switch setters serialize one input value with Json.NET into a named property and
 * save at once, and the getters return a named property as a raw string.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net.Sockets;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using System;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.DataContracts.Azure;
using SelbeLix.WAP.VConnect.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts.Commvault;
using SelbeLix.WAP.VConnect.DataContracts.CustomConnection;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.DataContracts.Veeam;
using SelbeLix.WAP.VConnect.DataContracts.OpenStack;
using SelbeLix.WAP.VConnect.DataContracts.WindowsServer;
using SelbeLix.WAP.VConnect.DataContracts.Aws;
using SelbeLix.WAP.VConnect.DataContracts.DataDomain;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using Newtonsoft.Json;

namespace SelbeLix.WAP.VConnect.Api.DataContext
{
    public partial class VConnectDataContext
    {

        /// <summary>
        /// Throws SelbeLixOpError if no stored connection has this ConnectionId. For each
        /// connection type it merges the incoming values with the stored ones, rebuilds
        /// CustomPropertiesString and saves everything in one SaveChanges call. A blank secret or
        /// address in the request keeps the value already saved.
        /// </summary>
        public void UpdatePlatformConnection(IConnection connection)
        {
            // The lookup uses only ConnectionId. The request's ConnectionType picks the branch
            // below and is never compared with the stored record's type.
            var toModify = PlatformConnections.FirstOrDefault(c => c.ConnectionId == connection.ConnectionId);

            if (toModify == null)
            {
                throw new SelbeLixOpError(string.Format("Platform Connection with id {0} does not exist", connection.ConnectionId));
            }

            // The uniqueness check runs only when the name changes, so a record saved under its
            // own name is not rejected as a duplicate of itself. It runs before any field is
            // assigned, so a duplicate name leaves toModify untouched.
            if (toModify.ConnectionName != connection.ConnectionName)
            {
                ValidateConnectionName(connection);
            }

            toModify.ConnectionName = connection.ConnectionName;
            // One UtcNow reading stamps LastUpdatedTime. The three flags below are copied as sent,
            // with no merge against stored values.
            var currentDateTime = DateTime.UtcNow;
            toModify.LastUpdatedTime = currentDateTime;
            toModify.ConnectionName = connection.ConnectionName;
            toModify.IsAllowManagement = connection.IsAllowManagement;
            toModify.IsEnabledForProvisioning = connection.IsEnabledForProvisioning;
            toModify.IsEnabledForServiceRequests = connection.IsEnabledForServiceRequests;            

            // Each branch casts the request to the concrete class for its type, so a request whose
            // runtime class does not match its ConnectionType throws InvalidCastException. The
            // stored side is rebuilt from toModify, a PlatformConnectionData, so its fields can
            // fill blanks. A ConnectionType matching none of the branches leaves
            // CustomPropertiesString as stored.
            if (connection.ConnectionType == ConnectionTypeEnum.Spf)
            {
                var existingSpfConnection = new SpfVmCloudConnection(toModify);
                var spfConnection = (SpfVmCloudConnection)connection;
                // The request's OperationTemplatesDirectory is the extra lookup path. It is
                // validated as sent, before any blanks are filled.
                var opTemplatesSubDir = spfConnection.OperationTemplatesDirectory;
                // A missing Spf template throws here. By then the common fields on toModify have
                // already changed in memory, but nothing has been saved.
                ValidateOperationTemplatesLookupPath(ConnectionTypeEnum.Spf, opTemplatesSubDir);

                // Blank means null or empty, so a value made only of spaces is kept as sent. For
                // example, an empty SpfServerUrl in the request gets the stored URL written into
                // the request object, which is the object that is serialized.
                if (string.IsNullOrEmpty(spfConnection.SpfServerUrl))
                {
                    spfConnection.SpfServerUrl = existingSpfConnection.SpfServerUrl;
                }
                if (string.IsNullOrEmpty(spfConnection.SpfUserName))
                {
                    spfConnection.SpfUserName = existingSpfConnection.SpfUserName;
                }
                if (string.IsNullOrEmpty(spfConnection.SpfPassword))
                {
                    spfConnection.SpfPassword = existingSpfConnection.SpfPassword;
                }

                if (string.IsNullOrEmpty(spfConnection.VmmStampUserName))
                {
                    spfConnection.VmmStampUserName = existingSpfConnection.VmmStampUserName;
                }
                if (string.IsNullOrEmpty(spfConnection.VmmStampPassword))
                {
                    spfConnection.VmmStampPassword = existingSpfConnection.VmmStampPassword;
                }

                // The merged request, not the stored object, becomes the new
                // CustomPropertiesString. A field that is blank in both the request and the stored
                // record is therefore saved blank.
                toModify.CustomPropertiesString = new PlatformConnectionData(spfConnection).CustomPropertiesString;
            }
            else if (connection.ConnectionType == ConnectionTypeEnum.Azure)
            {
                var existingAzureConnection = new AzureConnection(toModify);
                var azureConnection = (AzureConnection)connection;

                // Azure validates its own template files against the request's directory before
                // merging.
                var opTemplatesSubDir = azureConnection.OperationTemplatesDirectory;
                ValidateOperationTemplatesLookupPath(ConnectionTypeEnum.Azure, opTemplatesSubDir);

                if (!string.IsNullOrEmpty(azureConnection.SubscriptionGuid))
                    existingAzureConnection.SubscriptionGuid = azureConnection.SubscriptionGuid;

                // AADApplicationPassword is the only Azure field filled from the stored record.
                // Every other Azure field reaches CustomPropertiesString exactly as the request
                // holds it.
                if (string.IsNullOrEmpty(azureConnection.AADApplicationPassword))
                    azureConnection.AADApplicationPassword = existingAzureConnection.AADApplicationPassword;

                toModify.CustomPropertiesString = new PlatformConnectionData(azureConnection).CustomPropertiesString;
            }
            else if (connection.ConnectionType == ConnectionTypeEnum.Aws)
            {
                var existingAwsConnection = new AwsConnectionIn(toModify);
                var awsConnection = (AwsConnectionIn)connection;

                // Aws has no required template files, so with a null lookup path the check returns
                // without searching for any file.
                var opTemplatesSubDir = null as string;
                ValidateOperationTemplatesLookupPath(ConnectionTypeEnum.Aws, opTemplatesSubDir);

                if (!string.IsNullOrEmpty(awsConnection.AwsAccessKeyId))
                    existingAwsConnection.AwsAccessKeyId = awsConnection.AwsAccessKeyId;

                // The secret access key is the one Aws field filled from the stored record when
                // blank. Because awsConnection is what gets serialized, the other Aws fields are
                // persisted as sent.
                if (!string.IsNullOrEmpty(awsConnection.AwsSecretAccessKey))
                    existingAwsConnection.AwsSecretAccessKey = awsConnection.AwsSecretAccessKey;
                else
                    awsConnection.AwsSecretAccessKey = existingAwsConnection.AwsSecretAccessKey;

                if (!string.IsNullOrEmpty(awsConnection.VpcId))
                    existingAwsConnection.VpcId = awsConnection.VpcId;

                if (!string.IsNullOrEmpty(awsConnection.SubnetId))
                    existingAwsConnection.SubnetId = awsConnection.SubnetId;

                toModify.CustomPropertiesString = new PlatformConnectionData(awsConnection).CustomPropertiesString;
            }
            else if (connection.ConnectionType == ConnectionTypeEnum.Veeam)
            {
                var existingVeeamConnection = new VeeamBackupConnectionIn(toModify);
                var veeamConnection = (VeeamBackupConnectionIn)connection;

                var opTemplatesSubDir = null as String;
                ValidateOperationTemplatesLookupPath(ConnectionTypeEnum.Veeam, opTemplatesSubDir);

                // Veeam runs no real template check. Its server name, user name and password each
                // fall back to the stored value when blank.
                if (string.IsNullOrEmpty(veeamConnection.BackupServerName))
                    veeamConnection.BackupServerName = existingVeeamConnection.BackupServerName;

                if (string.IsNullOrEmpty(veeamConnection.BackupUserName))
                    veeamConnection.BackupUserName = existingVeeamConnection.BackupUserName;

                if (string.IsNullOrEmpty(veeamConnection.BackupPassword))
                    veeamConnection.BackupPassword = existingVeeamConnection.BackupPassword;

                // existingVmCloudConnInfo is read from the request and newVmCloudConnInfo from the
                // stored record, so the six checks below fill blanks in the request's server info
                // with stored values. Both VMCloudServerInfo values are dereferenced with no null
                // check.
                var existingVmCloudConnInfo = veeamConnection.VMCloudServerInfo;
                var newVmCloudConnInfo = existingVeeamConnection.VMCloudServerInfo;

                if (string.IsNullOrEmpty(existingVmCloudConnInfo.SPFServerUrl))
                    existingVmCloudConnInfo.SPFServerUrl = newVmCloudConnInfo.SPFServerUrl;

                if (string.IsNullOrEmpty(existingVmCloudConnInfo.SPFServerUsername))
                    existingVmCloudConnInfo.SPFServerUsername = newVmCloudConnInfo.SPFServerUsername;

                if (string.IsNullOrEmpty(existingVmCloudConnInfo.SPFServerPassword))
                    existingVmCloudConnInfo.SPFServerPassword = newVmCloudConnInfo.SPFServerPassword;

                if (string.IsNullOrEmpty(existingVmCloudConnInfo.VMMServerName))
                    existingVmCloudConnInfo.VMMServerName = newVmCloudConnInfo.VMMServerName;

                if (string.IsNullOrEmpty(existingVmCloudConnInfo.VMMServerUsername))
                    existingVmCloudConnInfo.VMMServerUsername = newVmCloudConnInfo.VMMServerUsername;

                if (string.IsNullOrEmpty(existingVmCloudConnInfo.VMMServerPassword))
                    existingVmCloudConnInfo.VMMServerPassword = newVmCloudConnInfo.VMMServerPassword;

                toModify.CustomPropertiesString = new PlatformConnectionData(veeamConnection).CustomPropertiesString;
            }
            else if (connection.ConnectionType == ConnectionTypeEnum.VCenter)
            {
                var existingVCenterConnection = new ApiClient.DataContracts.VSphereConnectionInfo(toModify);
                var vcenterConnection = (ApiClient.DataContracts.VSphereConnectionInfo)connection;
                // For VCenter, the request's OperationTemplatesDirectory is validated as the extra
                // lookup path for the two VCenter template files.
                var opTemplatesSubDir = vcenterConnection.OperationTemplatesDirectory;
                ValidateOperationTemplatesLookupPath(ConnectionTypeEnum.VCenter, opTemplatesSubDir);

                // The password is the only VCenter field filled from the stored record. The rest
                // of the request, including the directory validated above, is stored as sent.
                if (string.IsNullOrEmpty(vcenterConnection.Password))
                {
                    vcenterConnection.Password = existingVCenterConnection.Password;
                }
                toModify.CustomPropertiesString = new PlatformConnectionData(vcenterConnection).CustomPropertiesString;
            }
            else if (connection.ConnectionType == ConnectionTypeEnum.Commvault)
            {
                // Commvault runs no template check. WebConsoleUrl and Password fall back to the
                // stored values when blank, while the serialized UserName is the request's own
                // value.
                var existingCommvConnection = new CommvaultConnectionIn(toModify);
                var commvConnection = (CommvaultConnectionIn)connection;
                
                if (string.IsNullOrEmpty(commvConnection.WebConsoleUrl))
                    commvConnection.WebConsoleUrl = existingCommvConnection.WebConsoleUrl;

                if (!string.IsNullOrEmpty(commvConnection.UserName))
                    existingCommvConnection.UserName = commvConnection.UserName;

                if (string.IsNullOrEmpty(commvConnection.Password))
                    commvConnection.Password = existingCommvConnection.Password;

                // The server info merge runs only when IsVMCloudBackupsEnabled is true. With
                // backups disabled, this branch never reads either VMCloudServerInfo.
                if (commvConnection.IsVMCloudBackupsEnabled)
                {
                    // As in the Veeam branch, the first local comes from the request and the
                    // second from the stored record.
                    var existingVmCloudConnInfo = commvConnection.VMCloudServerInfo;
                    var newVmCloudConnInfo = existingCommvConnection.VMCloudServerInfo;

                    if (string.IsNullOrEmpty(existingVmCloudConnInfo.SPFServerUrl))
                        existingVmCloudConnInfo.SPFServerUrl = newVmCloudConnInfo.SPFServerUrl;

                    if (string.IsNullOrEmpty(existingVmCloudConnInfo.SPFServerUsername))
                        existingVmCloudConnInfo.SPFServerUsername = newVmCloudConnInfo.SPFServerUsername;

                    if (string.IsNullOrEmpty(existingVmCloudConnInfo.SPFServerPassword))
                        existingVmCloudConnInfo.SPFServerPassword = newVmCloudConnInfo.SPFServerPassword;

                    if (string.IsNullOrEmpty(existingVmCloudConnInfo.VMMServerName))
                        existingVmCloudConnInfo.VMMServerName = newVmCloudConnInfo.VMMServerName;

                    if (string.IsNullOrEmpty(existingVmCloudConnInfo.VMMServerUsername))
                        existingVmCloudConnInfo.VMMServerUsername = newVmCloudConnInfo.VMMServerUsername;

                    if (string.IsNullOrEmpty(existingVmCloudConnInfo.VMMServerPassword))
                        existingVmCloudConnInfo.VMMServerPassword = newVmCloudConnInfo.VMMServerPassword;                    
                }

                toModify.CustomPropertiesString = new PlatformConnectionData(commvConnection).CustomPropertiesString;
            }
            else if (connection.ConnectionType == ConnectionTypeEnum.OpenStack)
            {
                var existingOSConnection = new OpenStackConnectionIn(toModify);
                var osConnection = (OpenStackConnectionIn)connection;

                var opTemplatesSubDir = null as String;
                // OpenStack has no required template files, so this call never throws.
                ValidateOperationTemplatesLookupPath(ConnectionTypeEnum.OpenStack, opTemplatesSubDir);

                // All four OpenStack fields fall back to their stored values when blank, so a
                // request can change just one of them and keep the rest.
                if (string.IsNullOrEmpty(osConnection.Url))
                {
                    osConnection.Url = existingOSConnection.Url;
                }
                if (string.IsNullOrEmpty(osConnection.UserName))
                {
                    osConnection.UserName = existingOSConnection.UserName;
                }
                if (string.IsNullOrEmpty(osConnection.Password))
                {
                    osConnection.Password = existingOSConnection.Password;
                }
                if (string.IsNullOrEmpty(osConnection.ProjectId))
                {
                    osConnection.ProjectId = existingOSConnection.ProjectId;
                }
                

                toModify.CustomPropertiesString = new PlatformConnectionData(osConnection).CustomPropertiesString;
            }
            else if (connection.ConnectionType == ConnectionTypeEnum.DataDomain)
            {
                // DataDomain runs no template check. Its server URL, user name and password each
                // fall back to the stored value when blank.
                var existingDDConnection = new DataDomainConnectionIn(toModify);
                var ddConnection = (DataDomainConnectionIn)connection;

                if (string.IsNullOrEmpty(ddConnection.ServerUrl))
                {
                    ddConnection.ServerUrl = existingDDConnection.ServerUrl;
                }
                if (string.IsNullOrEmpty(ddConnection.UserName))
                {
                    ddConnection.UserName = existingDDConnection.UserName;
                }
                if (string.IsNullOrEmpty(ddConnection.Password))
                {
                    ddConnection.Password = existingDDConnection.Password;
                }

                toModify.CustomPropertiesString = new PlatformConnectionData(ddConnection).CustomPropertiesString;
            }
            else if (connection.ConnectionType == ConnectionTypeEnum.Custom)
            {
                // Custom connections are merged by parameter name in GetCustomConnectionProperties
                // rather than field by field.
                var customPropertiesString = GetCustomConnectionProperties(connection, toModify);
                toModify.CustomPropertiesString = customPropertiesString;
            }
            else if (connection.ConnectionType == ConnectionTypeEnum.WindowsServer)
            {
                var existingWServer = new WindowsServerConnection(toModify);
                var wsConnection = (WindowsServerConnection)connection;

                // Only the password is filled from the stored record. The computer name and user
                // name that get persisted are the request's values as sent.
                if (!string.IsNullOrEmpty(wsConnection.ComputerName))
                    existingWServer.ComputerName = wsConnection.ComputerName;
                
                if (!string.IsNullOrEmpty(wsConnection.UserName))
                    existingWServer.UserName = wsConnection.UserName;

                if (!string.IsNullOrEmpty(wsConnection.Password))
                    existingWServer.Password = wsConnection.Password;
                else
                    wsConnection.Password = existingWServer.Password;

                toModify.CustomPropertiesString = new PlatformConnectionData(wsConnection).CustomPropertiesString;
            }
            else if (connection.ConnectionType == ConnectionTypeEnum.SqlServer)
            {
                var existingSqlServer = new SqlServerConnection(toModify);
                var sqlConnection = (SqlServerConnection)connection;

                // Same rule as WindowsServer: only Password is filled from the stored record, and
                // the serialized server name and user name are the request's own.
                if (!string.IsNullOrEmpty(sqlConnection.SqlServerName))
                    existingSqlServer.SqlServerName = sqlConnection.SqlServerName;

                if (!string.IsNullOrEmpty(sqlConnection.UserName))
                    existingSqlServer.UserName = sqlConnection.UserName;

                if (!string.IsNullOrEmpty(sqlConnection.Password))
                    existingSqlServer.Password = sqlConnection.Password;
                else
                    sqlConnection.Password = existingSqlServer.Password;

                toModify.CustomPropertiesString = new PlatformConnectionData(sqlConnection).CustomPropertiesString;
            }

            // Set on every update whatever branch ran, after the new CustomPropertiesString is in
            // place.
            toModify.IsEncrypted = true;

            // Nothing above is written until this single save. A throw from validation or a cast
            // leaves the in-memory changes to toModify unsaved in the context.
            this.SaveChanges();
        }

        /// <summary>
        /// Builds the Custom type's new CustomPropertiesString. The stored record supplies
        /// everything except Parameters, which come from the request, and blank request values are
        /// filled from a stored parameter with the same name compared case-insensitively. Example:
        /// request Host='' and Port='443' with stored host='srv01' and Token='abc' gives
        /// Host='srv01' and Port='443'. Token is dropped because only the request's parameters are
        /// kept.
        /// </summary>
        private static string GetCustomConnectionProperties(IConnection connection, PlatformConnectionData data)
        {
            var dataToUpdate = ((CustomConnectionIn)connection);
            var dataFromDatabase = new CustomConnectionIn(data);
            var parametersFromDatabase = dataFromDatabase.Parameters;
            var parametersToUpdate = dataToUpdate.Parameters;
            foreach (var paramValue in parametersToUpdate)
            {
                // IsNullOrWhiteSpace here means a value of only spaces is also replaced, unlike
                // the IsNullOrEmpty checks in UpdatePlatformConnection. A blank parameter with no
                // stored match stays blank.
                if (string.IsNullOrWhiteSpace(paramValue.Value))
                {
                    // If stored names differ only in case, the first one in the stored list wins.
                    var parameterFromDatabase = parametersFromDatabase.FirstOrDefault(e => e.Name.Equals(paramValue.Name, StringComparison.OrdinalIgnoreCase));
                    if (parameterFromDatabase != null)
                    {
                        // The value is written into the request's own parameter object, which sits
                        // in the same list that is assigned to dataFromDatabase below.
                        paramValue.Value = parameterFromDatabase.Value;
                    }
                }
            }
            // The request's list replaces the stored list wholesale, so order and membership
            // follow the request.
            dataFromDatabase.Parameters = parametersToUpdate;
            var dataToPersist = new PlatformConnectionData(dataFromDatabase);
            return dataToPersist.CustomPropertiesString;
        }

        /// <summary>
        /// Throws SelbeLixOpError listing every missing required template file, all in one message.
        /// Each file is looked up under the application base directory, in the default sub folders
        /// and in subLookupPath. Only VCenter, Azure and Spf have required files. Any other type
        /// returns at once.
        /// </summary>
        private static void ValidateOperationTemplatesLookupPath(ConnectionTypeEnum connectionType, string subLookupPath)
        {
            // The lookup roots are the application base directory plus these relative folders.
            // subLookupPath is handed on as well and may be null for types that pass none.
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            var defaultSubDirs = new[] { "Templates", @"bin\Templates", @"bin\OpsTemplates", "bin" };

            var opTemplateFileNames = new List<string>();
            switch (connectionType)
            {
                case ConnectionTypeEnum.VCenter:
                    opTemplateFileNames.Add("VCenterStandAloneVMCreateTemplate.json");
                    opTemplateFileNames.Add("VCenterStandAloneVMDeleteTemplate.json");
                    break;
                case ConnectionTypeEnum.Azure:
                    opTemplateFileNames.Add("AzureStandAloneVMCreateTemplate.json");
                    opTemplateFileNames.Add("AzureStandAloneVMDeleteTemplate.json");
                    break;
                case ConnectionTypeEnum.Spf:
                    opTemplateFileNames.Add("SpfStandAloneVMCreateTemplate.json");
                    opTemplateFileNames.Add("SpfStandAloneVMDeleteTemplate.json");
                    break;
            }

            var notFound = new List<string>();
            // Every file is checked even after one is missing, so the error names all absent files
            // together. The found path is discarded.
            foreach (var templateFile in opTemplateFileNames)
            {
                string foundPath;
                if (!Utils.ValidateIfFileExists(templateFile, baseDir, defaultSubDirs, subLookupPath, out foundPath))
                {
                    notFound.Add(templateFile);
                }
            }

            if (notFound.Count == 0)
            {
                return;
            }

            // Example: VCenter with both files missing and subLookupPath 'Ops' gives
            // "OperationTemplate(s) 'VCenterStandAloneVMCreateTemplate.json,
            // VCenterStandAloneVMDeleteTemplate.json' does not exist in the path: Ops". A null
            // subLookupPath prints as nothing after the colon.
            var notFoundFileNames = String.Join(", ", notFound);
            throw new SelbeLixOpError(string.Format("OperationTemplate(s) '{0}' does not exist in the path: {1}",
                notFoundFileNames, subLookupPath));
        }

        /// <summary>
        /// Returns the stored operation templates directory. It returns null when the connection is
        /// not found and also when the property is null or empty, so callers cannot tell these
        /// cases apart.
        /// </summary>
        public string GetOperationTemplatesDir(int connectionId, ConnectionTypeEnum connectionType)
        {
            var data = GetPlatformConnectionData(connectionId, connectionType);
            if (data == null)
            {
                return null;
            }
            var subdir = data.GetCustomProperty("operationtemplatesdirectory");
            if (string.IsNullOrEmpty(subdir))
            {
                return null;
            }
            return subdir;
        }

        /// <summary>
        /// Returns the raw Networks string without parsing it. The lookup result is used without
        /// the null check that GetOperationTemplatesDir makes.
        /// </summary>
        public string GetConnectionNetworksJson(int connectionId, ConnectionTypeEnum connectionType)
        {
            var data = GetPlatformConnectionData(connectionId, connectionType);

            var networksJson = data.GetCustomProperty("Networks");
            return networksJson;
        }

        /// <summary>
        /// Same pattern for the Datastores property, returned as stored without parsing.
        /// </summary>
        public string GetVCenterConnectionDatastoresString(int connectionId, ConnectionTypeEnum connectionType)
        {
            var data = GetPlatformConnectionData(connectionId, connectionType);

            var datastoresString = data.GetCustomProperty("Datastores");
            return datastoresString;
        }

        /// <summary>
        /// Same pattern for the BackupProvider property, with no null check on the lookup result.
        /// </summary>
        public string GetConnectionBackupJson(int connectionId, ConnectionTypeEnum connectionType)
        {
            var data = GetPlatformConnectionData(connectionId, connectionType);

            var backupJson = data.GetCustomProperty("BackupProvider");
            return backupJson;
        }

        /// <summary>
        /// Reads the subscription-level connection record rather than the platform record. It
        /// returns null when no such record exists and otherwise returns the raw BackupConnections
        /// string.
        /// </summary>
        public string GetSubscriptionConnectionBackupsJson(string subscriptionId, int connectionId, ConnectionTypeEnum connectionType)
        {
            var data = GetSubscriptionConnectionData(subscriptionId, connectionId, connectionType);
            if (data == null)
            {
                return null;
            }
            var backup = data.GetCustomProperty("BackupConnections");
            return backup;
        }

        /// <summary>
        /// Same as the backups getter, for the Storages property of the subscription-level record.
        /// </summary>
        public string GetSubscriptionConnectionStoragesJson(string subscriptionId, int connectionId, ConnectionTypeEnum connectionType)
        {
            var data = GetSubscriptionConnectionData(subscriptionId, connectionId, connectionType);
            if (data == null)
            {
                return null;
            }
            var storage = data.GetCustomProperty("Storages");
            return storage;
        }

        /// <summary>
        /// Subscription-level Networks string. Unlike the two getters above, the lookup result is
        /// not checked for null.
        /// </summary>
        public string GetSubscriptionConnectionNetworksJson(string subscriptionId, int connectionId, ConnectionTypeEnum connectionType)
        {
            var data = GetSubscriptionConnectionData(subscriptionId, connectionId, connectionType);

            var networks = data.GetCustomProperty("Networks");
            return networks;
        }

        /// <summary>
        /// Same pattern for the DVSwitches property of the platform record.
        /// </summary>
        public string GetConnectionDVSwitchesJson(int connectionId, ConnectionTypeEnum connectionType)
        {
            var data = GetPlatformConnectionData(connectionId, connectionType);

            var dvSwitches = data.GetCustomProperty("DVSwitches");
            return dvSwitches;
        }

        /// <summary>
        /// Replaces the whole Networks property with the compact JSON of input.Networks and saves
        /// at once. A missing connection throws a plain Exception, not the SelbeLixOpError that
        /// UpdatePlatformConnection uses.
        /// </summary>
        public void UpdateConnectionNetworks(ConnectionNetworksIn input)
        {
            var data = GetPlatformConnectionData(input.ConnectionId, input.ConnectionType);
            if (data == null)
            {
                throw new Exception(string.Format("Connection with Id {0} and type {1} does not exist", input.ConnectionId, input.ConnectionType));
            }

            // Formatting.None writes the JSON with no indentation. A null Networks is written as
            // the text null, which replaces any stored list.
            var networksJson = JsonConvert.SerializeObject(input.Networks, Formatting.None);
            // The record's own IsEncrypted flag is passed through, along with the same key name
            // that every setter in this file uses.
            data.SetCustomProperty("Networks", networksJson, data.IsEncrypted, "PlatformConnectionsProtectKey");

            this.SaveChanges();
        }

        /// <summary>
        /// Same flow as UpdateConnectionNetworks, writing the DVSwitches property instead.
        /// </summary>
        public void UpdateConnectionDVSwitches(ConnectionDVSwitchesIn input)
        {
            var data = GetPlatformConnectionData(input.ConnectionId, input.ConnectionType);
            if (data == null)
            {
                throw new Exception(string.Format("Connection with Id {0} and type {1} does not exist", input.ConnectionId, input.ConnectionType));
            }

            var dvSwitchesJson = JsonConvert.SerializeObject(input.DVSwitches, Formatting.None);
            data.SetCustomProperty("DVSwitches", dvSwitchesJson, data.IsEncrypted, "PlatformConnectionsProtectKey");

            this.SaveChanges();
        }

        /// <summary>
        /// Spf overload: the type given to the lookup and to the error message is always Spf rather
        /// than read from the input.
        /// </summary>
        public void UpdateConnectionNetworks(ConnectionSpfNetworksIn input)
        {
            var data = GetPlatformConnectionData(input.ConnectionId, ConnectionTypeEnum.Spf);
            if (data == null)
            {
                throw new Exception(string.Format("Connection with Id {0} and type {1} does not exist", input.ConnectionId, ConnectionTypeEnum.Spf));
            }

            var networksJson = JsonConvert.SerializeObject(input.Networks, Formatting.None);
            data.SetCustomProperty("Networks", networksJson, data.IsEncrypted, "PlatformConnectionsProtectKey");

            this.SaveChanges();
        }

        /// <summary>
        /// OpenStack variant of the same Networks replacement. Only the input type differs.
        /// </summary>
        public void UpdateOpenStackConnectionNetworks(OpenStackConnectionNetworks input)
        {
            var data = GetPlatformConnectionData(input.ConnectionId, input.ConnectionType);
            if (data == null)
            {
                throw new Exception(string.Format("Connection with Id {0} and type {1} does not exist", input.ConnectionId, input.ConnectionType));
            }

            var networksJson = JsonConvert.SerializeObject(input.Networks, Formatting.None);
            data.SetCustomProperty("Networks", networksJson, data.IsEncrypted, "PlatformConnectionsProtectKey");

            this.SaveChanges();
        }

        /// <summary>
        /// Both Azure overloads store into the same Networks property, so whichever runs last
        /// decides the stored value.
        /// </summary>
        public void UpdateAzureConnectionNetworks(AzureNetworksInfo input)
        {
            var data = GetPlatformConnectionData(input.ConnectionId, input.ConnectionType);
            if (data == null)
            {
                throw new Exception(string.Format("Connection with Id {0} and type {1} does not exist", input.ConnectionId, input.ConnectionType));
            }

            var networksJson = JsonConvert.SerializeObject(input.Networks, Formatting.None);
            data.SetCustomProperty("Networks", networksJson, data.IsEncrypted, "PlatformConnectionsProtectKey");

            this.SaveChanges();
        }

        /// <summary>
        /// Takes the nested AzureConnectionNetworksIn type and otherwise follows the same lookup,
        /// serialize and save steps.
        /// </summary>
        public void UpdateAzureConnectionNetworks(AzureConnection.AzureConnectionNetworksIn input)
        {
            var data = GetPlatformConnectionData(input.ConnectionId, input.ConnectionType);
            if (data == null)
            {
                throw new Exception(string.Format("Connection with Id {0} and type {1} does not exist", input.ConnectionId, input.ConnectionType));
            }

            var networksJson = JsonConvert.SerializeObject(input.Networks, Formatting.None);
            data.SetCustomProperty("Networks", networksJson, data.IsEncrypted, "PlatformConnectionsProtectKey");

            this.SaveChanges();
        }

        /// <summary>
        /// Throws when any stored connection of the same ConnectionType already has an equal name,
        /// so the same name may exist under different types. UpdatePlatformConnection calls this
        /// only when the name changes.
        /// </summary>
        public void ValidateConnectionName(IConnection connection)
        {
            var existingDataWithSameName = PlatformConnections.FirstOrDefault(c => c.ConnectionType == connection.ConnectionType && c.ConnectionName == connection.ConnectionName);
            if (existingDataWithSameName != null)
            {
                throw new Exception(string.Format("Connection '{0}' already exists with the same Name. Please try again with different settings.", connection.ConnectionName));
            }

        }
    }
}
