/*
 * Carries an edit to an existing deployment request: its id, its new name and its request JSON.
 */
namespace SelbeLix.WAP.VConnect.DataContracts
{
    public class EditDeploymentRequestInput
    {
        public long DeploymentRequestId { get; set; }
        public string Name { get; set; }        
        public string DeploymentRequestJson { get; set; }
    }
}
