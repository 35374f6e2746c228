// The vConnect tenant extension's controller imports these namespaces, which hold no type that it uses:
// declared here so that the imports resolve.
namespace Microsoft.Azure.Portal.Models { }
namespace Microsoft.Azure.Portal.ServerExtension.VConnect.Utilities { }
namespace Microsoft.WindowsAzure.Management.Monitoring.Rest.DataContracts { }
namespace Microsoft.WindowsAzure.Server.ExtensionCommon.Client { }
namespace Microsoft.WindowsAzure.Server.ExtensionCommon.Request { }
