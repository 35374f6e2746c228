namespace SelbeLix.Operations.Common
{
    /// <summary>
    /// What a deployment provisions; its name is stored as the deployment's resource type (a VM
    /// deployment's resource id is its VM config id, a request deployment's the request's id).
    /// </summary>
    public enum DeploymentResourceType
    {
        VM,
        DeploymentRequest
    }
}
