// The shared VimClient library (SelbeLix.VMware.VimClient.Common) is not in the source; the
// VimClient files import its namespace but use none of its types.
namespace SelbeLix.VMware.VimClient.Common
{
}

// Likewise imported by CAVimCacheItem with none of its types used.
namespace SelbeLix.WAP.VConnect.Public.Contracts.Service
{
}
