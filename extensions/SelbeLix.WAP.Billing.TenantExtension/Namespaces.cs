// Callers name these namespaces in using directives but take no type from them: what they use
// lives elsewhere (core library, portal stand-ins).
namespace SelbeLix.WAP.Billing.Common.Client { }
namespace SelbeLix.WAP.PortalCommon.Billing { }
namespace Microsoft.WindowsAzure.Management.Monitoring.Rest.DataContracts { }
namespace Microsoft.WindowsAzure.Server.ExtensionCommon.Client { }
