// Callers name these namespaces in using directives but take no type from them: what they use
// lives elsewhere (core library, portal stand-ins).
namespace SelbeLix.Csp.Common.Api { }
namespace SelbeLix.Csp.Common.Entities { }
namespace SelbeLix.Csp.Common.WebApi { }
namespace SelbeLix.Csp.Common.WebApi.Http { }
namespace SelbeLix.Csp.Common.WebApi.Serialization { }
namespace SelbeLix.WAP.Billing.Common.Agent.ErrorCodes { }
namespace SelbeLix.WAP.Billing.Common.Billing { }
namespace SelbeLix.WAP.Billing.Common.Exceptions { }
namespace SelbeLix.WAP.Billing.ExtensionCore.Client { }
namespace Microsoft.WindowsAzure.Server.AdminManagement.Models { }
