/*
 * Holds the template JSON and parameter JSON being imported, along with a template type.
 */
namespace SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates
{
    public class ResourceTemplateImportData
    {
        private ResourceTemplateType? _templateType = null;

        /// <summary>
        /// Reads fall back to VConnectVmTemplate whenever the nullable backing field holds null.
        /// The constructor assigns that same value, so a new instance reports it either way.
        /// </summary>
        public ResourceTemplateType TemplateType
        {
            get
            {
                return _templateType ?? ResourceTemplateType.VConnectVmTemplate;
            }
            set
            {
                _templateType = value;
            }
        }

        public string TemplateJson { get; set; }

        public string TemplateParametersJson { get; set; }

        public ResourceTemplateImportData()
        {
            TemplateType = ResourceTemplateType.VConnectVmTemplate;
        }
    }
}
