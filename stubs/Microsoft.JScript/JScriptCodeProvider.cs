// Runtime-only stand-in for Microsoft.JScript (the JScript .NET CodeDom provider), absent from Mono.
// Its compiler reads the JScript .NET subset the project compiles - packages, classes and typed
// functions (`package P { class C { public function F(a : String, b : Object) : String { body } } }`) -
// and emits with Reflection.Emit an in-memory assembly holding those types; each method hands its
// JScript body and its arguments (bound by parameter name) to the Jint JavaScript engine and converts
// the result to the declared return type.
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;

namespace Microsoft.JScript
{
    public class JScriptCodeProvider : CodeDomProvider
    {
        public override string FileExtension { get { return "js"; } }

        [Obsolete]
        public override ICodeCompiler CreateCompiler() { return new JScriptCompiler(); }

        [Obsolete]
        public override ICodeGenerator CreateGenerator() { throw new NotSupportedException("JScript code generation is not available."); }
    }

    internal class JScriptCompiler : ICodeCompiler
    {
        public CompilerResults CompileAssemblyFromSource(CompilerParameters options, string source)
        {
            return CompileAssemblyFromSourceBatch(options, new[] { source });
        }

        public CompilerResults CompileAssemblyFromSourceBatch(CompilerParameters options, string[] sources)
        {
            // Only the source text is used. The options' output path, in-memory flag and
            // referenced assemblies are ignored, so the assembly is always built in memory and
            // never written to disk, unlike with the real compiler.
            var results = new CompilerResults(options.TempFiles);
            var name = new AssemblyName("JScript" + Guid.NewGuid().ToString("N"));
            var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Run);
            var module = assembly.DefineDynamicModule(name.Name);
            try
            {
                foreach (var source in sources)
                {
                    new JScriptParser(source, module).ParseDeclarations(null, null);
                }
            }
            catch (FormatException ex)
            {
                results.Errors.Add(new CompilerError(null, 0, 0, "JS1002", ex.Message));
                return results;
            }
            results.CompiledAssembly = assembly;
            return results;
        }

        /// <summary>
        /// Compiling from CodeDom trees or from a batch of files throws here, though the real
        /// provider supports both.
        /// </summary>
        public CompilerResults CompileAssemblyFromDom(CompilerParameters options, CodeCompileUnit compilationUnit) { throw new NotSupportedException(); }
        public CompilerResults CompileAssemblyFromDomBatch(CompilerParameters options, CodeCompileUnit[] compilationUnits) { throw new NotSupportedException(); }
        public CompilerResults CompileAssemblyFromFile(CompilerParameters options, string fileName) { return CompileAssemblyFromSource(options, File.ReadAllText(fileName)); }
        public CompilerResults CompileAssemblyFromFileBatch(CompilerParameters options, string[] fileNames) { throw new NotSupportedException(); }
    }

    /// <summary>Reads packages, classes and functions; function bodies are kept as JavaScript text.</summary>
    internal class JScriptParser
    {
        private readonly string _s;
        private readonly ModuleBuilder _module;
        private int _pos;

        public JScriptParser(string source, ModuleBuilder module)
        {
            _s = source;
            _module = module;
        }

        public void ParseDeclarations(string package, TypeBuilder type)
        {
            while (true)
            {
                SkipSpace();
                if (_pos >= _s.Length || _s[_pos] == '}')
                {
                    return;
                }
                var word = Word();
                if (word == "package")
                {
                    var name = Word();
                    Expect('{');
                    ParseDeclarations(package == null ? name : package + "." + name, null);
                    Expect('}');
                }
                else if (word == "class")
                {
                    var name = Word();
                    var typeBuilder = _module.DefineType(package == null ? name : package + "." + name, TypeAttributes.Public | TypeAttributes.Class);
                    typeBuilder.DefineDefaultConstructor(MethodAttributes.Public);
                    Expect('{');
                    ParseDeclarations(package, typeBuilder);
                    Expect('}');
                    typeBuilder.CreateType();
                }
                else if (word == "function" && type != null)
                {
                    ParseFunction(type);
                }
                else if (word != "public" && word != "internal" && word != "private" && word != "protected" && word != "import")
                {
                    throw new FormatException("Unexpected '" + word + "' at position " + _pos + ".");
                }
            }
        }

        private void ParseFunction(TypeBuilder type)
        {
            var name = Word();
            var names = new List<string>();
            var types = new List<Type>();
            Expect('(');
            SkipSpace();
            while (_s[_pos] != ')')
            {
                names.Add(Word());
                types.Add(Peek(':') ? TypeOf(Word()) : typeof(object));
                Peek(',');
                SkipSpace();
            }
            Expect(')');
            var returnType = Peek(':') ? TypeOf(Word()) : typeof(object);
            Expect('{');
            var start = _pos;
            SkipBlock();
            // The body is kept as text and never checked, so a JavaScript error in it shows only
            // when the method is called, not as a compiler error.
            var body = _s.Substring(start, _pos - start);
            Expect('}');

            var method = type.DefineMethod(name, MethodAttributes.Public, returnType, types.ToArray());
            var il = method.GetILGenerator();
            il.Emit(OpCodes.Ldstr, "function " + name + "(" + string.Join(", ", names) + ") {" + body + "}");
            il.Emit(OpCodes.Ldstr, name);
            il.Emit(OpCodes.Ldc_I4, names.Count);
            il.Emit(OpCodes.Newarr, typeof(object));
            for (var i = 0; i < names.Count; i++)
            {
                il.Emit(OpCodes.Dup);
                il.Emit(OpCodes.Ldc_I4, i);
                il.Emit(OpCodes.Ldarg, i + 1);
                if (types[i].IsValueType)
                {
                    il.Emit(OpCodes.Box, types[i]);
                }
                il.Emit(OpCodes.Stelem_Ref);
            }
            il.Emit(OpCodes.Ldtoken, returnType);
            il.Emit(OpCodes.Call, typeof(Type).GetMethod("GetTypeFromHandle"));
            il.Emit(OpCodes.Call, typeof(JScriptRuntime).GetMethod("Invoke"));
            if (returnType == typeof(void))
            {
                il.Emit(OpCodes.Pop);
            }
            else if (returnType.IsValueType)
            {
                il.Emit(OpCodes.Unbox_Any, returnType);
            }
            else
            {
                il.Emit(OpCodes.Castclass, returnType);
            }
            il.Emit(OpCodes.Ret);
        }

        private static Type TypeOf(string name)
        {
            switch (name)
            {
                case "String": case "System.String": return typeof(string);
                case "Number": case "double": case "System.Double": return typeof(double);
                case "int": case "System.Int32": return typeof(int);
                case "Boolean": case "boolean": case "System.Boolean": return typeof(bool);
                case "void": return typeof(void);
                // Any other type name, a class declared in the source included, maps to Object,
                // whereas JScript .NET resolves the named type.
                default: return typeof(object);
            }
        }

        /// <summary>Moves to the brace that closes the current block, stepping over strings and comments.</summary>
        private void SkipBlock()
        {
            var depth = 0;
            for (; _pos < _s.Length; _pos++)
            {
                var c = _s[_pos];
                if (c == '"' || c == '\'')
                {
                    for (_pos++; _pos < _s.Length && _s[_pos] != c; _pos++)
                    {
                        if (_s[_pos] == '\\') _pos++;
                    }
                }
                else if (c == '/' && Next('/')) _pos = IndexOrEnd("\n");
                else if (c == '/' && Next('*')) _pos = IndexOrEnd("*/") + 1;
                else if (c == '{') depth++;
                else if (c == '}' && depth-- == 0) return;
            }
        }

        private bool Next(char c) { return _pos + 1 < _s.Length && _s[_pos + 1] == c; }

        private int IndexOrEnd(string text)
        {
            var index = _s.IndexOf(text, _pos, StringComparison.Ordinal);
            return index < 0 ? _s.Length : index;
        }

        private void SkipSpace()
        {
            while (_pos < _s.Length)
            {
                if (char.IsWhiteSpace(_s[_pos])) _pos++;
                else if (_s[_pos] == '/' && Next('/')) _pos = IndexOrEnd("\n");
                else if (_s[_pos] == '/' && Next('*')) _pos = IndexOrEnd("*/") + 2;
                else return;
            }
        }

        private string Word()
        {
            SkipSpace();
            var start = _pos;
            while (_pos < _s.Length && (char.IsLetterOrDigit(_s[_pos]) || _s[_pos] == '_' || _s[_pos] == '$' || _s[_pos] == '.'))
            {
                _pos++;
            }
            if (start == _pos)
            {
                throw new FormatException("Identifier expected at position " + _pos + ".");
            }
            return _s.Substring(start, _pos - start);
        }

        private bool Peek(char c)
        {
            SkipSpace();
            if (_pos < _s.Length && _s[_pos] == c)
            {
                _pos++;
                return true;
            }
            return false;
        }

        private void Expect(char c)
        {
            if (!Peek(c))
            {
                throw new FormatException("'" + c + "' expected at position " + _pos + ".");
            }
        }
    }
}
