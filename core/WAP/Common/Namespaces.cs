// Callers name SelbeLix.WAP.Common.Utility and .Extensions in using directives; the helpers
// themselves (Utils, SelbeLixExtensions) live in SelbeLix.WAP.Common.
namespace SelbeLix.WAP.Common.Utility { }
namespace SelbeLix.WAP.Common.Extensions { }
