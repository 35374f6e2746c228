/*
 * Script result type whose payload is a single string value.
 */
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public class JsonStringResult : ScriptResult<string>
    {
    }
}
