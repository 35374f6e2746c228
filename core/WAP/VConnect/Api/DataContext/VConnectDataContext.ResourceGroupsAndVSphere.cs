/*
 * Seeds and maintains vConnect configuration rows, and stores vSphere connections and their
 * licenses. The seed routines create platform connections for Veeam backup settings and a local
 * CSP connection, then a "default" resource group for each subscription. VMs that have no group
 * are moved into the new default group, and each group that has no role rows gets a Contributor
 * role for the wildcard identity. The vSphere methods list, add and update connections and insert
 * or update one license row per connection. Every write path calls SaveChanges itself, so each
 * method commits its own changes.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Caching;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.CustomConnection;
using SelbeLix.WAP.VConnect.DataContracts.ResourceGroups;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.DataContracts.Veeam;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceGroups;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.Roles;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;

namespace SelbeLix.WAP.VConnect.Api.DataContext
{
public partial class VConnectDataContext
{
    #region SchemaOne

    /// <summary>
    /// Resource groups, each tied to a subscription; the seed code treats the group named "default"
    /// as a subscription's default group.
    /// </summary>
    public DbSet<ResourceGroupData> ResourceGroups { get; set; }

	/// <summary>
	/// Runs the migration once: it returns at once when IsBackupSettingsMigrated reports true.
	/// Otherwise it reads the "AdditionalSettings" app settings as key/value pairs. ToDictionary
	/// throws if those settings repeat a key.
	/// </summary>
	public void AddBackupConnectionFromSettingsTab()
    {
        if(IsBackupSettingsMigrated())
        {
            return;
        }

        var backupConnectionInput = new VeeamBackupConnectionIn(GetAppSettingsInfo("AdditionalSettings").ToDictionary(s => s.Key, s => s.Value));
        
        // With neither Hyper-V nor VMware backups enabled, no connection is created, but the
        // settings are still marked migrated so later calls return early.
        if (!backupConnectionInput.IsHyperVBackupsEnabled && !backupConnectionInput.IsVMwareBackupsEnabled)
        {
            UpdateBackupSettingsToMigrated();
            return;
        }

        backupConnectionInput.ConnectionName = "VeeamBackup";
        backupConnectionInput.ConnectionType = ConnectionTypeEnum.Veeam;
        backupConnectionInput.IsAllowManagement = true;
        backupConnectionInput.IsEnabledForProvisioning = true;
        // The VMware flag carries over from the settings as read; only Hyper-V turns on the two
        // extra backup flags.
        if (backupConnectionInput.IsHyperVBackupsEnabled)
        {

            backupConnectionInput.IsVConnectHyperVBackupsEnabled = true;
            backupConnectionInput.IsVMCloudBackupsEnabled = true;
        }

        var backupPlatformConnectionData = new PlatformConnectionData(backupConnectionInput);
        backupPlatformConnectionData.CreatedByUser = "VConnect Configuration Seed";
        PlatformConnections.Add(backupPlatformConnectionData);
        SaveChanges();

        // The migrated mark is set only after SaveChanges succeeds, so a failed save leaves the
        // migration to run again on the next call.
        UpdateBackupSettingsToMigrated();
    }

    /// <summary>
    /// Idempotent: it adds the connection only when no Custom connection named
    /// "LocalConnectionForCsp" exists. The connection is created with management, provisioning and
    /// service requests all disabled.
    /// </summary>
    public void AddCustomConnectionForCSP()
    {
        if (!GetPlatformConnections(c => c.ConnectionType == ConnectionTypeEnum.Custom && c.ConnectionName == "LocalConnectionForCsp").ToList().Any())
        {
           CustomConnectionIn localCspConnection = new CustomConnectionIn();

            localCspConnection.ConnectionName = "LocalConnectionForCsp";
            localCspConnection.ConnectionType = ConnectionTypeEnum.Custom;
            localCspConnection.IsAllowManagement = false;
            localCspConnection.IsEnabledForProvisioning = false;
            localCspConnection.IsEnabledForServiceRequests = false;
            PlatformConnectionData data = new PlatformConnectionData(localCspConnection);
            data.CreatedByUser = "VConnect Configuration Seed";
            PlatformConnections.Add(data);
            SaveChanges();
        }
    }


    public List<ResourceGroupInfo> GetSubscriptionResourceGroups(string subscriptionId)
    {
        // The query is materialized first so that the ResourceGroupInfo constructor runs in
        // memory. A subscription with no groups yields an empty list.
        var resourceGroups = ResourceGroups.Where(rg => rg.SubscriptionId == subscriptionId).ToList();

        return resourceGroups.Select(rg => new ResourceGroupInfo(rg)).ToList();
    }

    public void AddDefaultResourceGroupAndRolesForSubscription(string subscriptionId)
    {
        var rg = new ResourceGroupData()
        {
            SubscriptionId = subscriptionId,
            Name = "default",
            ProvisioningStatus = ResourceGroupProvisioningStatus.Available,
            CreatedTime = DateTime.UtcNow
        };
        ResourceGroups.Add(rg);
        // This save comes before rg.Id is read for the role row below.
        SaveChanges();

        // First throws when there is no wildcard identity of IdentityType.All or no Contributor
        // role. By that point the group has already been saved.
        var wc = Identities.First(x => x.Identity == WilcardUserIdentityName && x.IdentityType == IdentityType.All);
        var contributor = Roles.First(r => r.Name == "Contributor");

        var rgr = new UserIdentityResourceGroupRole()
        {
            UserIdentityId = wc.Id,
            ResourceGroupId = rg.Id,
            RoleId = contributor.Id
        };
        ResourceGroupRoles.Add(rgr);
        SaveChanges();
    }

    public void AddDefaultResourceGroups()
    {
        var subIds = Subscriptions.Select(s => s.SubscriptionId).ToList();
        var rgSubIds = ResourceGroups.Where(rg => rg.Name == "default").Select(rg => rg.SubscriptionId).ToList();

        // Example: subscriptions A, B and C, with a default group only for A, give newIds B and C.
        // Except also drops repeated ids.
        var newIds = subIds.Except(rgSubIds).ToList();
        if (newIds.Count == 0)
        {
            return;
        }

        var newRgs = newIds.Select(s => new ResourceGroupData()
        {
            SubscriptionId = s,
            Name = "default",
            ProvisioningStatus = ResourceGroupProvisioningStatus.Available,
            CreatedTime = DateTime.UtcNow
        }).ToList();

        // AddRange returns the added entities, and their Ids are read after the save below, in the
        // VM loop.
        var addedRgs = ResourceGroups.AddRange(newRgs);
        var addedCount = SaveChanges();
        EventLogLogger.LogInfo(string.Format("Seed: Added {0} default ResourceGroups to Database", addedCount));

        // Loads every VM that is not deleted and has no group, then gives each one the default
        // group of its subscription. VMs whose subscription already had a default group keep a
        // null ResourceGroupId. Example: a group-less VM in B gets B's new group; one in A stays
        // null.
        var allVMs = VMConfigDatas.Where(v => v.CurrentState != ResourceConfigState.Deleted && v.ResourceGroupId == null).ToList();
        foreach (var rg in addedRgs)
        {
            allVMs.Where(v => v.SubscriptionId == rg.SubscriptionId).ToList().ForEach(v => v.ResourceGroupId = rg.Id);
        }
        // The counts logged here and above are the number of rows SaveChanges wrote.
        var fixedCount = SaveChanges();
        EventLogLogger.LogInfo(string.Format("Seed: Fixed ResourceGroupId of {0} VMConfigs in Database", fixedCount));
    }

    public void AddDefaultResourceGroupRoles()
    {
        // Here the wildcard identity is matched by name alone, with no IdentityType condition.
        var wc = Identities.First(x => x.Identity == WilcardUserIdentityName);
        // Selects every resource group with no role row at all, whether or not it is named
        // "default".
        var defaultResourceGroupsNeededRole = ResourceGroups.Where(rg => !ResourceGroupRoles.Any(rgr => rgr.ResourceGroupId == rg.Id)).ToList();
        if (!defaultResourceGroupsNeededRole.Any())
        {
            EventLogLogger.LogInfo("Seed: All ResourceGroup have atleast one ResourceGroupRole.");
            return;
        }

        var contributor = Roles.First(r => r.Name == "Contributor");

        var newRoles = new List<UserIdentityResourceGroupRole>();
        foreach (var rg in defaultResourceGroupsNeededRole)
        {
            var rgr = new UserIdentityResourceGroupRole()
            {
                UserIdentityId = wc.Id,
                ResourceGroupId = rg.Id,
                RoleId = contributor.Id
            };
            newRoles.Add(rgr);
        }

        if (newRoles.Count > 0)
        {
            ResourceGroupRoles.AddRange(newRoles);
        }

        // The save and the log line run even when no roles were queued.
        var addedRgr = SaveChanges();
        EventLogLogger.LogInfo(string.Format("Seed: Added {0} default ResourceGroupRoles to Database", addedRgr));
    }

    public ResourceGroupData GetDefaultResourceGroup(string subscriptionId)
    {
        // Returns null when the subscription has no group named "default".
        return ResourceGroups.FirstOrDefault(rg => rg.SubscriptionId == subscriptionId && rg.Name == "default");
    }

    /// <summary>
    /// License rows, keyed in practice by VSphereConnectionId through UpdateLicense.
    /// </summary>
    public DbSet<LicenseData> Licenses { get; set; }
    #endregion

    public void DeleteConnection(int connectionId)
	{
		this.DeletePlatformConnection(connectionId);
	}

    public IEnumerable<IVSphereConnectionData> GetVSphereConnections()
    {
        var allVSphereConnections = new List<IVSphereConnectionData>();
        // Only connections of type VSphere that are enabled for provisioning are listed; disabled
        // ones are left out.
        var vSphereConnectionDatas = this.PlatformConnections.Where(c => c.IsEnabledForProvisioning && c.ConnectionType == ConnectionTypeEnum.VSphere).ToList();

        foreach (var data in vSphereConnectionDatas)
        {
            allVSphereConnections.Add(new VSphereConnectionInfo(data));
        }

        return allVSphereConnections;
    }

    public IVSphereConnectionData AddConnectionAndLicenseAndSave(VSphereConnectionInfo connection)
    {
        // Uniqueness is checked by ConnectionName alone, across connections of any type. The
        // message reports the incoming Url, Datacenter and Cluster.
        var existingConnection = PlatformConnections.FirstOrDefault(c => c.ConnectionName == connection.ConnectionName);

        if (existingConnection != null)
        {
            throw new Exception(string.Format(
                "Connection '{0}' already exists with the same Name: '{1}', Datacenter: '{2}' and Cluster: '{3}'. Please try again with different settings.",
                connection.ConnectionName,
                connection.Url,
                connection.Datacenter,
                connection.Cluster));
        }

        // The connection is saved before it is wrapped, and the wrapped result is returned to the
        // caller.
        var newPlatformConnectionData = this.AddPlatformConnection(connection, true);
        this.SaveChanges();
        return new VSphereConnectionInfo(newPlatformConnectionData);
    }

    /// <summary>
    /// Throws when the id is unknown. Otherwise the base fields are overwritten from the input, and
    /// CreatedTime is set to the same current time as LastUpdatedTime.
    /// </summary>
    public void UpdateConnection(VSphereConnectionInfo connection)
    {
        var existingConnection = PlatformConnections.FirstOrDefault(c => c.ConnectionId == connection.ConnectionId);

        if (existingConnection == null)
        {
            throw new Exception("Connection doesnt exists");
        }

        existingConnection.LastUpdatedTime = DateTime.UtcNow;
        existingConnection.CreatedTime = DateTime.UtcNow;
        existingConnection.ConnectionName = connection.ConnectionName;
        existingConnection.IsAllowManagement = connection.IsAllowManagement;
        existingConnection.IsEnabledForProvisioning = connection.IsEnabledForProvisioning;
        existingConnection.IsEnabledForServiceRequests = connection.IsEnabledForServiceRequests;
        existingConnection.ConnectionType = connection.ConnectionType;
        
        // The custom properties start from the stored record. Url and the SSO and certificate
        // flags are always replaced. Password, UserName, Datacenter and Cluster change only when
        // the input value is non-empty. Example: an empty Password keeps the stored one, while an
        // empty Url clears HostServerUrl.
        var customProperties = new VSphereConnectionData(existingConnection);
        customProperties.HostServerUrl = connection.Url;
        if (!string.IsNullOrEmpty(connection.Password))
        {
            customProperties.Password = connection.Password;
        }

        if (!string.IsNullOrEmpty(connection.UserName))
        {
            customProperties.UserName = connection.UserName;
        }
        customProperties.IsNotDisableSSO = connection.IsNotDisableSSO;
        customProperties.IsNotIgnoreCert = connection.IsNotIgnoreCert;

        if (!string.IsNullOrEmpty(connection.Datacenter))
        {
            customProperties.Datacenter = connection.Datacenter;
        }

        if (!string.IsNullOrEmpty(connection.Cluster))
        {
            customProperties.Cluster = connection.Cluster;
        }

        // The serialized properties are copied onto the tracked record so that SaveChanges stores
        // them.
        existingConnection.CustomPropertiesString = customProperties.CustomPropertiesString;
        this.SaveChanges();
    }

    /// <summary>
    /// Inserts or updates the license for one connection. If a row exists, the first one found is
    /// overwritten field by field and saved; otherwise a new row is inserted.
    /// </summary>
    public void UpdateLicense(int vSphereConnectionId, LicenseInfoOut license)
    {
        var existingLicense = this.Licenses.FirstOrDefault(l => l.VSphereConnectionId == vSphereConnectionId);
        if (existingLicense != null)
        {
            existingLicense.CostUnit = license.CostUnit;
            existingLicense.EditionKey = license.EditionKey;
            existingLicense.Evaluation = license.Evaluation;
            existingLicense.ExpirationDate = license.ExpirationDate;
            existingLicense.FileVersion = license.FileVersion;
            existingLicense.IsValidLicenseKeySet = license.IsValidLicenseKeySet;
            existingLicense.LastUpdatedTime = DateTime.UtcNow;
            existingLicense.Name = license.Name;
            existingLicense.ProductName = license.ProductName;
            existingLicense.ProductVersion = license.ProductVersion;
            existingLicense.Total = license.Total;
            existingLicense.Used = license.Used;

            this.SaveChanges();
        }
        else
        {
            this.UpdateLicenseAndSave(license, vSphereConnectionId);
        }
    }

    /// <summary>
    /// Builds a new row with the same fields as the update path, stamped with the current UTC time,
    /// then adds and saves it.
    /// </summary>
    private void UpdateLicenseAndSave(LicenseInfoOut license, int vSphereConnectionId)
    {
        var licenseData = new LicenseData()
        {
            CostUnit = license.CostUnit,
            EditionKey = license.EditionKey,
            Evaluation = license.Evaluation,
            ExpirationDate = license.ExpirationDate,
            FileVersion = license.FileVersion,
            IsValidLicenseKeySet = license.IsValidLicenseKeySet,
            LastUpdatedTime = DateTime.UtcNow,
            Name = license.Name,
            ProductName = license.ProductName,
            ProductVersion = license.ProductVersion,
            Total = license.Total,
            Used = license.Used,
            VSphereConnectionId = vSphereConnectionId,
        };
        this.Licenses.Add(licenseData);
        this.SaveChanges();
    }
}
}
