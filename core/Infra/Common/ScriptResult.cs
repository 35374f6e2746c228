/*
 * Adds a typed Details payload to the ScriptResult base.
 */
namespace SelbeLix.Infra.Common
{
    public class ScriptResult<T> : ScriptResult
    {
        public T Details { get; set; }
    }
}
