// Callers name SelbeLix.WAP.Billing.Common.OutData in using directives; the output contracts
// themselves live in SelbeLix.WAP.Billing.Common.Contracts and .DataContracts.
namespace SelbeLix.WAP.Billing.Common.OutData { }
