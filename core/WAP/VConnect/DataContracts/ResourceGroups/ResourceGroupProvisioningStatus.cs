/*
 * Provisioning states for a resource group; values step by 100, skipping 400.
 */
namespace SelbeLix.WAP.VConnect.DataContracts.ResourceGroups
{
    public enum ResourceGroupProvisioningStatus
    {
        Initializing = 0,
        Available = 100,
        Deploying = 200,
        Deleting = 300,
        Deleted = 500
    }

}
