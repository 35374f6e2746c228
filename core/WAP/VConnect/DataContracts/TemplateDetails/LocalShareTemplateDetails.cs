/*
 * Holds a template entry from a local share: display text, owner and update metadata, a script
 * path, the template JSON and its parameter definition, and the template type.
 */
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using System;

namespace SelbeLix.WAP.VConnect.DataContracts.TemplateDetails
{
    public class LocalShareTemplateDetails
    {
        public string ItemDisplayName { get; set; }
        public string Icon { get; set; }
        public string Description { get; set; }
        public string Summary { get; set; }
        public string GithubUsername { get; set; }
        public DateTime DateUpdated { get; set; }
        public string ScriptPath { get; set; }
        public string TemplateJson { get; set; }
        /// <summary>
        /// Uses the same ResourceTemplateType enum as the other template detail classes.
        /// </summary>
        public ResourceTemplateType TemplateType { get; set; }
        public string Company { get; set; }
        public string ResourceName { get; set; }
        public string TemplateParametersDefinition { get; set; }

    }
}
