// The vConnect API's controllers and WebApiConfig import these namespaces, which hold no type in
// the source: they are declared here so that the imports resolve.
namespace SelbeLix.WAP.VConnect.Api.Common { }
namespace SelbeLix.WAP.VConnect.Api.Security { }
namespace SelbeLix.WAP.VConnect.Api.Models { }
namespace SelbeLix.WAP.VConnect.Common.Tenant { }
namespace SelbeLix.WAP.VConnect.Public.Contracts.Tenant { }
namespace SelbeLix.WAP.Common.Extensions { }
namespace SelbeLix.Api.ParamsHelper { }
namespace SelbeLix.WAP.VConnect.Persistence.Sql.Entities { }
