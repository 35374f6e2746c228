using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace SelbeLix.Api
{
    public static class Miscellaneous
    {
        /// <summary>The name of the method that reads it (of the async method, when read in one).</summary>
        public static string CurrentMethodName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var method = new StackFrame(1).GetMethod();
                var type = method.DeclaringType?.Name ?? string.Empty;
                // An async method runs as MoveNext of its compiler-made "<Name>d__N" type.
                return method.Name == "MoveNext" && type.StartsWith("<") ? type.Substring(1, type.IndexOf('>') - 1) : method.Name;
            }
        }
    }
}
