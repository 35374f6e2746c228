// Part of the Microsoft.JScript stand-in: runs the compiled JScript functions on the Jint JavaScript
// engine (one engine per thread and function, the function defined once), arguments bound by name,
// .NET objects reached through Jint's CLR interop.
using System;
using System.Collections.Generic;
using Jint;
using Jint.Runtime;

namespace Microsoft.JScript
{
    public static class JScriptRuntime
    {
        [ThreadStatic]
        private static Dictionary<string, Engine> _engines;

        public static object Invoke(string functionSource, string functionName, object[] args, Type returnType)
        {
            if (_engines == null)
            {
                _engines = new Dictionary<string, Engine>();
            }
            if (!_engines.TryGetValue(functionSource, out var engine))
            {
                engine = new Engine();
                engine.Execute(functionSource);
                _engines[functionSource] = engine;
            }
            var result = engine.Invoke(functionName, args);
            if (returnType == typeof(string)) return TypeConverter.ToString(result);
            if (returnType == typeof(double)) return TypeConverter.ToNumber(result);
            if (returnType == typeof(int)) return TypeConverter.ToInt32(result);
            if (returnType == typeof(bool)) return TypeConverter.ToBoolean(result);
            if (returnType == typeof(void)) return null;
            return result.ToObject();
        }
    }
}
