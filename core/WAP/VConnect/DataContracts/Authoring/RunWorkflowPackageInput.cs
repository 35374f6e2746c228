using System.Collections.Generic;
using Trisul.Workflows.Contracts.Models.WorkflowStore;

namespace SelbeLix.WAP.VConnect.DataContracts.Authoring
{
    /// <summary>
    /// A workflow package to run from the authoring page (AuthoringController.RunWorkflow): its
    /// definition and the workflow's input arguments by name.
    /// </summary>
    public class RunWorkflowPackageInput
    {
        public WorkflowPackageDefinition PackageDefinition { get; set; }
        public Dictionary<string, object> Inputs { get; set; }
    }

    /// <summary>
    /// A workflow package with the name and version (in the form System.Version reads) it runs under.
    /// </summary>
    public class WorkflowPackageDefinition
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public WorkflowPackage Package { get; set; }
    }
}
