using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;

namespace SelbeLix.WAP.VConnect.Api.DataContext
{
    public partial class VConnectDataContext
    {
        /// <summary>
        /// AddResourceTemplate for a template cloned from a repository entry; the template rows hold
        /// no description column, so the entry's description is not kept.
        /// </summary>
        public ResourceTemplateData AddResourceTemplate(string name, string manifestJson, ResourceTemplateType templateType,
                                                        string userId, string templateParametersJson, string scopeId, ResourceTemplateScopeType scope, string description)
        {
            return AddResourceTemplate(name, manifestJson, templateType, userId, templateParametersJson, scopeId, scope);
        }

        /// <summary>
        /// Replaces the name, JSON, type and parameter definition of the template of that id in that
        /// scope; the caller must save.
        /// </summary>
        public ResourceTemplateData UpdateResourceTemplate(long templateId, string name, string manifestJson, ResourceTemplateType templateType,
                                                           string userId, string templateParametersJson, string scopeId, ResourceTemplateScopeType scope)
        {
            var resourceTemplateData = this.ResourceTemplates.Single(rt => rt.Id == templateId && rt.Scope == scope && rt.ScopeId == scopeId);
            resourceTemplateData.Name = name;
            resourceTemplateData.ResourceTemplateJson = manifestJson;
            resourceTemplateData.TemplateType = templateType;
            resourceTemplateData.TemplateTypeString = templateType.ToString();
            resourceTemplateData.TemplateParametersJson = templateParametersJson;
            resourceTemplateData.UpdatedDateTime = DateTime.UtcNow;
            return resourceTemplateData;
        }

        public Task<DeploymentData> GetDeploymentByDeploymentIdAsync(long deploymentId)
        {
            return this.Deployments.SingleOrDefaultAsync(d => d.DeploymentId == deploymentId);
        }
    }
}
