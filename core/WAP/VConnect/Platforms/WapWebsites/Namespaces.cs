// The WAP websites operations import these namespaces of libraries that are not in the source
// (SelbeLix.Util, the WAP jobs extensions) but use none of their types.
namespace SelbeLix.Util
{
}

namespace SelbeLix.WAP.Jobs.Extensions
{
}
