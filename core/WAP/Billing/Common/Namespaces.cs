// Callers name these namespaces in using directives but take no type from them: what they use
// lives elsewhere (the output contracts in SelbeLix.WAP.Billing.Common.Contracts and .DataContracts,
// the subscription state in the WAP samples' data contracts).
namespace SelbeLix.WAP.Billing.Common.OutData { }
namespace SelbeLix.Billing.DataContracts.Report { }
namespace SelbeLix.WAP.Common.Entities.Models { }
namespace WAPBilling.Common.DataContracts { }
namespace SelbeLix.WAP.ApiClient.Billing { }
