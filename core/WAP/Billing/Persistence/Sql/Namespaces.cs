// Callers name these namespaces in using directives but take no type from them: what they use
// lives elsewhere in the core library.
namespace SelbeLix.Diagnostics { }
namespace SelbeLix.WAP.Common.Utilities { }
namespace SelbeLix.WAP.Billing.Common.Exceptions { }
namespace SelbeLix.WAP.Billing.Common.Extensions { }
namespace SelbeLix.WAP.Billing.Common.Models { }
namespace SelbeLix.WAP.Billing.Common.Operations { }
namespace SelbeLix.Infra.Operations.Common.Contracts { }
