using System;
using System.Linq;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceGroups;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Platforms.Azure;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public sealed partial class TenantController
    {
        /// <summary>
        /// The parameter definition stored with an ARM template: one parameter per template parameter,
        /// the caller's definition of that name where it gives one (its label, description, default),
        /// else the one read from the template.
        /// </summary>
        private static ParametersList GetArmTemplateMergedParameters(ParametersList templateParameters, Template template)
        {
            var merged = new ParametersList();
            foreach (var parameter in AzureVmTemplateParamDefHelper.GetParametersList(template))
            {
                merged.Add(templateParameters?.FirstOrDefault(p => p.Name == parameter.Name) ?? parameter);
            }
            return merged;
        }

        /// <summary>
        /// The tenant's resource group of that id; a group of another subscription is refused.
        /// </summary>
        private static ResourceGroupData GetResourceGroup(string subscriptionId, long resourceGroupId, VConnectDataContext context)
        {
            var resourceGroup = context.ResourceGroups.SingleOrDefault(g => g.Id == resourceGroupId && g.SubscriptionId == subscriptionId);
            if (resourceGroup == null)
                throw new InvalidOperationException($"Resource group {resourceGroupId} does not belong to subscription {subscriptionId}.");
            return resourceGroup;
        }
    }
}
