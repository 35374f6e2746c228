/*
 * Script result type whose payload is a ResourcePoolResult holding a pool name.
 */
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public class CreateRPResult : ScriptResult<ResourcePoolResult>
    {
    }
}
