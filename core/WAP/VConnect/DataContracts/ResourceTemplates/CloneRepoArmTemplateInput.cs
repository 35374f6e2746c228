namespace SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates
{
    /// <summary>
    /// A repository ARM template to copy: its company and resource name (or template id), and the copy's name.
    /// </summary>
    public class CloneRepoArmTemplateInput
    {
        public string Company { get; set; }
        public string ResourceName { get; set; }
        public string TemplateId { get; set; }
        public string Name { get; set; }
    }
}
