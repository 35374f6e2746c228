// Callers name these namespaces in using directives but take no type from them: what they use
// lives elsewhere in the core library. (Empty namespaces of the core assembly don't reach this one.)
namespace Infra.Operations.Provider { }
namespace SelbeLix.Infra.Logger { }
namespace SelbeLix.Infra.Operations.DeploymentService.Utils { }
namespace SelbeLix.Billing.WAP.ViewModels { }
namespace SelbeLix.Csp.Provider.PartnerCenter.Common { }
namespace SelbeLix.Payment.Contracts.Discoverability { }
namespace SelbeLix.WAP.Common.ManagementAdapters.Monitoring { }
namespace SelbeLix.WAP.BillingDataService.ServiceData.Common { }
namespace SelbeLix.WAP.Billing.WAPDataServices { }
namespace SelbeLix.WAP.Billing.Operations { }
namespace SelbeLix.WAP.Billing.Common.Entities { }
namespace SelbeLix.WAP.Billing.Common.Exceptions { }
namespace SelbeLix.WAP.Billing.Common.Extensions { }
namespace SelbeLix.WAP.Billing.Common.Operations { }
namespace SelbeLix.WAP.Billing.Common.Providers { }
namespace SelbeLix.WAP.Billing.Common.Reporting { }
namespace SelbeLix.WAP.Billing.Common.Repository { }
namespace SelbeLix.WAP.Billing.Persistence.Sql.Admin { }
namespace SelbeLix.WAP.Billing.Persistence.Sql.AzureStackQuota { }
namespace SelbeLix.WAP.Billing.Persistence.Sql.Engine { }
