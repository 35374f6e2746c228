// Callers name these namespaces in using directives; what they use from them lives elsewhere
// (the output contracts in SelbeLix.WAP.Billing.Common.Contracts and .DataContracts).
namespace SelbeLix.WAP.Billing.Common.OutData { }
namespace SelbeLix.Billing.DataContracts.Report { }
namespace SelbeLix.WAP.Common.Entities.Models { }
namespace WAPBilling.Common.DataContracts { }
