/*
 * Holds a template's JSON and parameter JSON for export; the constructor presets TemplateType to
 * VConnectVmTemplate, which stays unless reassigned.
 */
namespace SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates
{
    public class ResourceTemplateExportData
    {
        public ResourceTemplateType TemplateType { get; set; }

        public string TemplateJson { get; set; }

        public string TemplateParametersJson { get; set; }

        public ResourceTemplateExportData()
        {
            TemplateType = ResourceTemplateType.VConnectVmTemplate;
        }
    }
}
