/*
 * Builds the application-log storage parameters for a resource template. It reads the
 * subscription's Azure connections from the repository and asks each connection's provider for its
 * resource groups. Each group becomes one option, and that option parameter is placed with a
 * retention-days parameter in a new category and section. The section is put first in the
 * template's sections. Any exception is recorded on the call log instead of being thrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Common.Service;
using SelbeLix.WAP.VConnect.DataContracts.DataContracts.Azure;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using SelbeLix.WAP.VConnect.Platforms.Azure;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public sealed partial class TenantController : AdminTenantCommonController
    {
        /// <summary>
        /// top is nullable, so a missing value stays null rather than becoming zero.
        /// </summary>
        public class ResourceFilter
        {
            public string subscriptionId;
            public string resourceGroup;
            public string resourceType;
            public string defaultLocation;
            public int? top;
        }


        private async Task AddAzureSqlAppLogStorageOptionValues(VConnectDataContext repository, string subscriptionId, ResourceTemplateParamDef paramDef, bool loadFromAzure)
        {
            // The call log is tagged before any work, so an error reported in the catch block is
            // recorded against this subscription and method.
            UpdateCallLogSubscriptionAndMethodProperties(subscriptionId, nameof(AddAzureSqlAppLogStorageOptionValues));
            try
            {
                var param = new Parameter(true, "Application Log Storage", null, null)
                {
                    Name = "appLogStorage",
                    Label = "Application Log Storage",
                    Type = Parameter.OptionType
                };
                // Only Azure connections contribute options. A subscription with none still
                // gets the section, with an empty select list.
                var connections = repository.SubscriptionConnections.Include("Connection").Where(c => c.SubscriptionId == subscriptionId && (int)c.ConnectionType == (int)SelbeLix.WAP.VConnect.Public.Contracts.ConnectionTypeEnum.Azure).ToList();
                foreach (var c in connections)
                {
                    // Connections are handled one after another, each awaiting its own
                    // resource-group query; loadFromAzure is handed to the provider unchanged.
                    foreach (var rg in await ConnectionManager.GetAzureConnectionProvider(this.RepositoryFactory, c.Connection,loadFromAzure).GetResourceGroups(subscriptionId))
                    {
                        // The stored value ends with the connection Id and the shown text ends
                        // with the connection name, so group "rg1" on connection 7 named "Prod"
                        // gives value "rg1/<storage>/7" and label "rg1/<storage>/Prod".
                        param.OptionValues.Add(new OptionValue($"{rg.Name}/{Storage.DefaultStorageForDataAppLog}/{c.Id}", $"{rg.Name}/{Storage.DefaultStorageForDataAppLog}/{c.Connection.ConnectionName}"));
                    }
                }
                
                var section = new Section { Title = "Azure SQL Storage for Application Log" };

                var category = new Category { CategoryName = "Application Log" };
                
                category.Parameters.Add(param);
                
                var param1 = new Parameter(true, "Retention Days for Application Log", null, null)
                {
                    Name = "appLogRetentionDays",
                    Label = "Retention Days for Application Log",
                    Type = Parameter.GroupType
                };
                category.Parameters.Add(param1);
                
                section.Categories.Add(category);
                // Inserting at index 0 puts this section ahead of the existing ones; a failure
                // before this line leaves paramDef without it.
                paramDef.Params.Sections.Insert(0, section);
                
            }
            catch (Exception ex)
            {
                // The exception is swallowed, so the caller sees normal completion and a template
                // with no log-storage section.
                UpdateCallLogMessageStatus(string.Format("Error occurred while DataAppLogStorage:{0}!", ex.Message));
            }
        }
    }
}
