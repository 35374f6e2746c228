/*
 * Evaluates JScript expression strings. The static constructor compiles a tiny JScript class once,
 * in memory, and its Eval method is then invoked through reflection. Eval runs JScript eval on the
 * text with a resources parameter in scope, which is how formula expressions reach
 * ResourcesObject.GetValue. The EvalTo* methods turn the result into text and parse it as an int,
 * double, bool or decimal.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.Utils
{

    internal class JScript10Evaluator
    {
        private readonly static object _evaluator; 
        private readonly static Type _evaluatorType;
        /// <summary>
        /// The declared String return type converts whatever eval produces to text before it
        /// reaches .NET.
        /// </summary>
        private static readonly string _jscriptSource = @"package SelbeLix.JScript
            {
               class JScript10Eval
               {
                  public function Eval(expr : String, resources : Object) : String 
                  {
                     return eval(expr);
                  }
               }
            }";

        static JScript10Evaluator()
        {
            var options = new Microsoft.JScript.JScriptCodeProvider()
                .CreateCompiler();
            var parameters = new System.CodeDom.Compiler.CompilerParameters {GenerateInMemory = true};
            var results = options.CompileAssemblyFromSource(parameters, _jscriptSource);
            _evaluatorType = results.CompiledAssembly.GetType("SelbeLix.JScript.JScript10Eval");
            _evaluator = Activator.CreateInstance(_evaluatorType);
        }

        #region EvalTo*  Stack Implementation
        public static int EvalToInteger(String statement)
        {
            // Passes null resources, so the statement must not reference resources.
            return int.Parse(EvalToString(statement, null), System.Globalization.CultureInfo.InvariantCulture);
        }

        public static double EvalToDouble(string statement, object resources)
        {
            // Parsed with the invariant culture, so the text must use a dot as the decimal
            // separator.
            return double.Parse(EvalToString(statement, resources), System.Globalization.CultureInfo.InvariantCulture);
        }

        public static bool EvalToBoolean(string statement, object resources)
        {
            // bool.Parse accepts only true or false, in any case; any other text throws a
            // FormatException.
            return bool.Parse(EvalToString(statement, resources));
        }

        public static decimal EvalToDecimal(string statement, object resources)
        {
            return decimal.Parse(EvalToString(statement, resources), System.Globalization.CultureInfo.InvariantCulture); 

        }

        public static string EvalToString(string statement, object resources)
        {
            object result = EvalToObject(statement, resources);

            // Do not remove this blog, necessary to debug some formulas
            Log.WriteDebug(nameof(JScript10Evaluator), $"JScript10Evaluator - Evaluting statement:\n{statement}\nResult: {result}");

            return result.ToString();
        }

        public static object EvalToObject(string statement, object resources)
        {
            // Every call shares the one static evaluator instance.
            return _evaluatorType.InvokeMember("Eval",
                System.Reflection.BindingFlags.InvokeMethod, null, 
                _evaluator, new object[] { statement, resources});

        }
        #endregion
    }

}
