// Callers name SelbeLix.WAP.VConnect.Api.Engine.Queues (and .Queues.VMProvision) in using
// directives only; the queued execution they use lives in SelbeLix.WAP.Common.
namespace SelbeLix.WAP.VConnect.Api.Engine.Queues { }
namespace SelbeLix.WAP.VConnect.Api.Engine.Queues.VMProvision { }
