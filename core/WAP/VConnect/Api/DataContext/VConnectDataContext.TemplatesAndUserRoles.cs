/*
 * Exposes the Entity Framework sets and query helpers this partial data context uses for operation
 * templates, automation assets, user groups, identities and roles, resource templates, tags and
 * parameter specs. Most add, update and remove methods only change tracked entities, so the caller
 * must call SaveChanges afterwards. The exceptions are AddWildCardUserIdentity and SeedRolesToDb,
 * which save on their own. The resource template queries share one visibility rule: Global
 * templates are visible to every tenant, and Tenant templates only to the subscription in ScopeId.
 * Lookups that miss either return null, do nothing, or throw SelbeLixOpError, depending on the
 * method.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Linq;
using System.Web.ModelBinding;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Assets;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.Assets;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceGroups;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceTemplates;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.Roles;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.UserGroups;
using SelbeLix.WAP.VConnect.DataContracts;

namespace SelbeLix.WAP.VConnect.Api.DataContext
{
    public partial class VConnectDataContext
    {
        public void AddOperationTemplate(OperationsTemplateStoreData data)
        {
            this.OperationsTemplateStore.Add(data);
        }

        public OperationsTemplateOut GetOperationTemplate(int opId)
        {
            // The lookup is by primary key. A miss throws instead of returning null, and the
            // result is copied into a detached OperationsTemplateOut, so callers never hold the
            // tracked entity.
            var opStore = this.OperationsTemplateStore.FirstOrDefault(t => t.OperationTemplateId == opId);
            if (opStore == null)
            {
                throw new SelbeLixOpError(string.Format("VM TemplateJson with id {0} does not exist", opId));
            }
            var opTemplateOut = new OperationsTemplateOut()
                {
                    OperationTemplateId = opStore.OperationTemplateId,
                    Name = opStore.Name,
                    TemplateJson = opStore.TemplateJson,
                    TemplatePath = opStore.TemplatePath
                };
            return opTemplateOut;
        }

        /// <summary>
        /// Only Name, TemplateJson and UpdatedTime are copied onto the tracked row, and
        /// TemplatePath keeps its stored value. The change reaches the database only when the
        /// caller saves.
        /// </summary>
        public int UpdateOperationTemplate(OperationsTemplateStoreData data)
        {
            var opStore = this.OperationsTemplateStore.SingleOrDefault(t => t.OperationTemplateId == data.OperationTemplateId);
            if (opStore == null)
            {
                throw new SelbeLixOpError(string.Format("VM TemplateJson with id {0} does not exist", data.OperationTemplateId));
            }
            opStore.Name = data.Name;
            opStore.TemplateJson = data.TemplateJson;
            opStore.UpdatedTime = data.UpdatedTime;
            return opStore.OperationTemplateId;
        }

        public void RemoveOperationTemplateJson(int opId)
        {
            var opStore = this.OperationsTemplateStore.SingleOrDefault(t => t.OperationTemplateId == opId);
            if (opStore == null)
            {
                throw new SelbeLixOpError(string.Format("VM TemplateJson with Id {0} does not exist", opId));
            }
            // This marks the row for deletion. Nothing is removed until SaveChanges runs.
            this.OperationsTemplateStore.Remove(opStore);
        }

        #region Automation Asset related
        public DbSet<AutomationAssetData> AutomationAssets { get; set; }
        public IEnumerable<IAutomationAssetData> GetAssets(AssetType type, AssetScopeType scope, string scopeId = null)
        {
            // The enums are compared through int casts, so the parameter and column enum types
            // only need matching numeric values. Assets with a null or empty ScopeId match any
            // scopeId. For example, with scopeId "abc", rows with ScopeId null, "" or "abc" match.
            // The query is deferred and runs when enumerated.
            return this.AutomationAssets.Where(a => (int) a.Type == (int) type && (int) a.Scope == (int) scope &&(a.ScopeId == null || a.ScopeId == String.Empty || a.ScopeId == scopeId));
        }

        public IEnumerable<IAutomationAssetData> GetAssets()
        {
            return AutomationAssets;
        }

        #endregion

        #region UserGroups
        public DbSet<UserGroupData> UserGroups { get; set; }
        public DbSet<UserGroupUsersData> UserGroupUsers { get; set; }

        public List<UserGroupData> GetUserGroupsData(string subscriptionId)
        {
            // Include eagerly loads each group's GroupUsers collection in the same query. ToList
            // runs it immediately.
            return UserGroups.Include("GroupUsers").Where(ug => ug.SubscriptionId == subscriptionId).ToList();
        }

        public UserGroupData GetUserGroupData(long id)
        {
            // Returns null when no group has this id.
            return UserGroups.Include("GroupUsers").FirstOrDefault(ug => ug.Id == id);
        }

        public UserGroupData AddUserGroup(UserGroupData userGroupData)
        {
            return UserGroups.Add(userGroupData);
        }
        #endregion

        #region User Roles
        public DbSet<UserIdentity> Identities { get; set; }
        public DbSet<UserIdentitySubscriptionRole> SubscriptionRoles { get; set; }
        public DbSet<UserIdentityResourceGroupRole> ResourceGroupRoles { get; set; }
        public DbSet<RoleData> Roles { get; set; }

        public UserIdentity GetUserIdentity(string userIdentity,IdentityType identityType)
        {
            // A match needs both the identity string and its type. The same string under another
            // IdentityType is not found.
            return Identities.FirstOrDefault(i => i.Identity == userIdentity && i.IdentityType == identityType);
        }

        public UserIdentity AddWildCardUserIdentity()
        {
            // This lookup is by name only. A stored wildcard row with any IdentityType is reused.
            var wildCard = Identities.FirstOrDefault(x => x.Identity == WilcardUserIdentityName);
            if (wildCard == null)
            {
                wildCard = Identities.Add(new UserIdentity()
                {
                    Identity = WilcardUserIdentityName,
                    IdentityType = IdentityType.All
                });
                // Saving here gives the new identity its database-generated key before it is
                // returned. Callers can then use its Id right away, for example in
                // GetResourceGroupRole.
                this.SaveChanges();
            }
            return wildCard;
        }

        public UserIdentityResourceGroupRole GetResourceGroupRole(long resourceGroupId, UserIdentity userIdentity, string roleName)
        {
            // userIdentity must be non-null, because its Id is read while the query is built. The
            // role is matched by name through the Role navigation, not by role key.
            return ResourceGroupRoles.FirstOrDefault(r => r.ResourceGroupId == resourceGroupId && r.Identity.Id == userIdentity.Id && r.Role.Name == roleName);
        }

        public void AddResourceGroupRole(long resourceGroupId,UserIdentity userIdentity, RoleData role)
        {
            var userIdentityResourceGroupRole = new UserIdentityResourceGroupRole()
            {
                Identity = userIdentity,
                Role = role,
                ResourceGroupId = resourceGroupId
            };
            // No duplicate check is made. Calling this twice with the same group, identity and
            // role tracks two rows, so callers can use GetResourceGroupRole first.
            this.ResourceGroupRoles.Add(userIdentityResourceGroupRole);
        }

        public void SeedRolesToDb()
        {
            this.AddRoleIfNotExists("Owner", "Default Owner Role");
            this.AddRoleIfNotExists("Contributor", "Default Contributor Role");
            this.AddRoleIfNotExists("Reader", "Default Reader Role");
            // SaveChanges returns the number of rows written. The log shows 3 on an empty Roles
            // table and 0 once all three roles exist, so seeding can run repeatedly.
            var records=this.SaveChanges();
            EventLogLogger.LogInfo(string.Format("Seed: Added {0} primary Roles to Database",records));
        }


        private void AddRoleIfNotExists(string name, string description)
        {
            // This queries the database, not roles added earlier in the same unsaved pass. It
            // works here because the three seeded names differ.
            var role = this.Roles.FirstOrDefault(r => r.Name == name);
            if (role == null)
            {
                role = new RoleData() { Name = name, Description = description };
                this.Roles.Add(role);
            }
        }
        #endregion


        #region Resource Templates

        public DbSet<ResourceTemplateData> ResourceTemplates { get; set; }
        public DbSet<SubscriptionResourceTemplateData> SubscriptionResourceTemplates { get; set; }

        
        public ResourceTemplateData AddResourceTemplate(string name, string manifestJson, ResourceTemplateType templateType, 
                                                        string userId, string templateParametersJson = null,string scopeId = null,ResourceTemplateScopeType scope = ResourceTemplateScopeType.Tenant)
        {

            // The enum values are also stored as strings in TemplateTypeString and ScopeString.
            // Creation and update times are set in UTC. The entity is only tracked, and its Id is
            // assigned when the caller saves.
            var resourceTemplateData = new ResourceTemplateData()
            {
                Name=name,
                ResourceTemplateJson =manifestJson,
                TemplateType =templateType,
                TemplateTypeString= templateType.ToString(),
                TemplateParametersJson = templateParametersJson,
                Scope =scope,
                ScopeString = scope.ToString(),
                ScopeId=scopeId,
                CreatedBy = userId,
                CreatedDateTime =DateTime.UtcNow,
                UpdatedDateTime=DateTime.UtcNow
            };
           
            this.ResourceTemplates.Add(resourceTemplateData);
            return resourceTemplateData;
        }

        public IResourceTemplateData GetResourceTemplateData(long templateId)
        {
            return this.ResourceTemplates.FirstOrDefault(rt => rt.Id == templateId);
        }

        public IEnumerable<ResourceTemplateData> GetArmTemplates(ResourceTemplateScopeType scope = ResourceTemplateScopeType.Global, string scopeId = null)
        {
            // A null scopeId returns ARM templates of the given scope for every ScopeId. A
            // non-null scopeId narrows the result to that one owner.
            return this.ResourceTemplates.Where(rt => rt.TemplateType == ResourceTemplateType.ArmTemplate && 
                                                      rt.Scope == scope &&
                                                      (scopeId == null || rt.ScopeId == scopeId));
        }

        public IEnumerable<ResourceTemplateData> GetVmResourceTemplates(ResourceTemplateScopeType scope = ResourceTemplateScopeType.Global, string scopeId = null)
        {
            // This uses the same scope filter as GetArmTemplates but selects the
            // AzureResourceManager template type.
            return this.ResourceTemplates.Where(rt => rt.TemplateType == ResourceTemplateType.AzureResourceManager &&
                                                      rt.Scope == scope &&
                                                      (scopeId == null || rt.ScopeId == scopeId));
        }

        public IEnumerable<ResourceTemplateData> GetGlobalResourceTemplates()
        {
            return this.ResourceTemplates.Where(rt => rt.Scope == ResourceTemplateScopeType.Global);
        }

        public IEnumerable<ResourceTemplateData> GetTenantOnlyResourceTemplates(string scopeId = null)
        {
            // This returns only templates owned by this subscription. Global templates are
            // excluded, unlike GetAllTenantResourceTemplates.
            return this.ResourceTemplates.Where(rt => rt.Scope == ResourceTemplateScopeType.Tenant && rt.ScopeId == scopeId);
        }
         public IEnumerable<ResourceTemplateData> GetAllTenantResourceTemplates(string scopeId)
        {
            // This is the tenant visibility rule: every Global template plus the Tenant templates
            // owned by scopeId.
            return this.ResourceTemplates.Where(rt => rt.Scope == ResourceTemplateScopeType.Global || 
                                                (rt.Scope == ResourceTemplateScopeType.Tenant && rt.ScopeId == scopeId));
        }

        public IEnumerable<ResourceTemplateData> GetTenantResourceTemplates(ResourceTemplateType templateType, string scopeId)
        {
            // This applies the same visibility rule as GetAllTenantResourceTemplates, limited to
            // one template type.
            return this.ResourceTemplates.Where(rt => rt.TemplateType == templateType &&
                                                      (rt.Scope == ResourceTemplateScopeType.Global || 
                                                       (rt.Scope == ResourceTemplateScopeType.Tenant && rt.ScopeId == scopeId)));
        }

        public  ResourceTemplateData GetTenantResourceTemplate(ResourceTemplateType templateType,  string scopeId,long templateId)
        {
            // Returns null when the id exists but belongs to another subscription or has a
            // different type. A tenant cannot read another tenant's template by guessing its id.
            return this.ResourceTemplates.FirstOrDefault(rt => rt.TemplateType ==  templateType &&
                                                            rt.Id == templateId &&
                                                            (rt.Scope == ResourceTemplateScopeType.Global || 
                                                            (rt.Scope == ResourceTemplateScopeType.Tenant && rt.ScopeId == scopeId)));
        }

               
        public ResourceTemplateData GetResourceTemplate(string templateName, ResourceTemplateScopeType scope = ResourceTemplateScopeType.Global, string scopeId = null)
        {
            // The name is matched with Contains, so "Web" also matches "WebServer". A Global
            // template always qualifies whatever scope is passed, and FirstOrDefault has no
            // ordering, so with several matches any one may come back.
            return this.ResourceTemplates.FirstOrDefault(rt => rt.Name.Contains(templateName) && 
                                                              (rt.Scope == ResourceTemplateScopeType.Global || 
                                                              (rt.Scope == scope && (scopeId == null || rt.ScopeId == scopeId))));
        }

        public bool IsResourceTemplateExists(string templateName, ResourceTemplateScopeType scope = ResourceTemplateScopeType.Global, string scopeId = null)
        {
            // This needs an exact name match, unlike the name-based GetResourceTemplate. Global
            // templates count whatever scope is passed, and a null scopeId accepts any owner
            // within that scope.
            return this.ResourceTemplates.Any(rt => rt.Name == templateName && 
                                                   (rt.Scope == ResourceTemplateScopeType.Global ||
                                                   (rt.Scope == scope && (scopeId == null || rt.ScopeId == scopeId))));
        }

        public ResourceTemplateData GetResourceTemplate(long templateId)
        {
            return this.ResourceTemplates.FirstOrDefault(rt => rt.Id == templateId);
        }

        public void DeleteResourceTemplate(long templateId)
        {
            // A missing id is a silent no-op. Templates of any scope can be removed by this
            // overload.
            var rt = this.ResourceTemplates.FirstOrDefault(t => t.Id == templateId);
            if (rt == null)
            {
                return;
            }

            this.ResourceTemplates.Remove(rt);
        }

        public void DeleteResourceTemplate(string subscriptionId, long templateId)
        {
            // Only Tenant templates owned by subscriptionId are found here. A Global template, or
            // another tenant's template, with this id is left untouched without error.
            var rt = this.ResourceTemplates.FirstOrDefault(t => t.Scope == ResourceTemplateScopeType.Tenant && t.ScopeId == subscriptionId && t.Id == templateId);
            if (rt == null)
            {
                return;
            }

            this.ResourceTemplates.Remove(rt);
        }
        
        public void ValidateResourceTemplateName(string subscriptionId, string templateName)
        {
            // IsResourceTemplateExists also counts Global templates. A tenant name that equals any
            // Global template name is rejected, as well as one equal to the tenant's own
            // templates.
            if (this.IsResourceTemplateExists(templateName, ResourceTemplateScopeType.Tenant, subscriptionId))
            {
                throw new Exception("Resource Template with the same name already exists.");
            }
        }
        #endregion

        #region Resource Group Tags
        public DbSet<TagData> Tags { get; set; }
        public DbSet<ResourceGroupTagData> ResourceGroupTags { get; set; }
        public DbSet<VmConfigTagData> VmConfigTags { get; set; }

        /// <summary>
        /// Adds a given tag data to database
        /// </summary>
        public TagData AddTag(ITagInfo tag)
        {
            // A new TagData is built from the supplied tag info on every call. Existing tags with
            // the same content are not reused.
            var t = new TagData(tag);
            return this.Tags.Add(t);
        }
        
        public void AddVMConfigTag(int vmConfigId, ITagInfo tag)
        {
           // If no VM configuration has this id, the method returns without error and creates no
           // tag.
           var vmConfig=VMConfigDatas.FirstOrDefault(v => v.Id == vmConfigId);
            if (vmConfig != null)
            {
                var tagData=AddTag(tag);
                // The join row points at the newly tracked tag. Both reach the database together
                // when the caller saves.
                vmConfig.Tags.Add(new VmConfigTagData() {Tag = tagData});
            }
        }


        #endregion

        #region Param Specs

        public DbSet<ParamSpecData> ParamSpecs { get; set; }

        public DbSet<VMTemplateParamSpecData> VMTemplateParamSpecs { get; set; }

        public IEnumerable<IParamSpecData> GetParamSpecs()
        {
            return ParamSpecs;
        } 

        public List<ParamSpecInfo> GetConnectionParamSpecs(ConnectionTypeEnum connectionType)
        {
            // The first ToList runs the filter in the database. The projection into ParamSpecInfo
            // then runs in memory. Rows match when ConnectionTypeHint equals the enum member's
            // name text, for example a hint stored with a different spelling or case does not
            // match.
            return ParamSpecs.Where(ps => ps.ConnectionTypeHint == connectionType.ToString()).ToList()
                .Select(ps=>new ParamSpecInfo() { Name = ps.Name, Id= ps.Id, OsTypeHint = ps.OsTypeHint,}).ToList();
        }


        /// <summary>
        /// Gets Param Def for a given connection paramspecid.
        /// Adjusts any datatype that is not supported in post datacontracts as string.
        /// </summary>
        public ParamDef GetSpecParamDef(int paramSpecId)
        {
            // A missing spec throws instead of returning null. The stored ParamDefJson is parsed
            // into a ParamDef and passed through SanitizeSecureString before it is returned.
            var ps = ParamSpecs.FirstOrDefault(p => p.Id == paramSpecId);
            if (ps == null)
            {
                throw new SelbeLixOpError(string.Format("Param Spec with id {0} does not exist", paramSpecId));
            }
            return ParamDefHelper.SanitizeSecureString(ParamDefHelper.GetParamDef(ps.ParamDefJson, true));
        }


        public IEnumerable<IVMTemplateParamSpecData> GetVMTemplatesParamSpecs()
        {
            // Include loads each row's ParamSpec navigation in the same query. The query is
            // deferred until enumerated.
            return VMTemplateParamSpecs.Include("ParamSpec");
        } 


        #endregion 

    }
}
