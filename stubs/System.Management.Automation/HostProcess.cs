// Stand-in for the PowerShell engine behind System.Management.Automation's PowerShell and Pipeline: Windows PowerShell
// has no runtime on Mono, so each Invoke hands its commands to real PowerShell, the host process in
// PowerShellHost/ (the served Microsoft.PowerShell.SDK on .NET 10, started as `dotnet powershell/PowerShellHost.dll`
// from the program's folder or its bin/), and rebuilds the output objects and the error, warning, verbose and debug
// records from its reply (PowerShellHost/Program.cs describes both). A script meant for another machine (a runspace
// over WSManConnectionInfo) runs on this machine, which stands in for every target; its output comes back as
// remote output does, with "Deserialized." type names. Runspace state does not carry over from one Invoke to the next:
// each starts from the runspace's modules and variables.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Management.Automation.Runspaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace System.Management.Automation
{
    internal static class HostProcess
    {
        private static string Find()
        {
            foreach (var dir in new[] { "powershell", Path.Combine("bin", "powershell") })
            {
                var dll = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dir, "PowerShellHost.dll");
                if (File.Exists(dll)) return dll;
            }
            throw new RuntimeException("The PowerShell host (powershell/PowerShellHost.dll) is not beside the program.");
        }

        /// <summary>Runs the commands as one pipeline; started receives the host process so that Stop can end it.</summary>
        internal static Collection<PSObject> Invoke(IEnumerable<Command> commands, IEnumerable input, Runspace runspace, bool remote,
            PSDataStreams streams, Action<Process> started)
        {
            var request = new JObject
            {
                ["WorkingDirectory"] = Environment.CurrentDirectory,
                ["Modules"] = new JArray((runspace?.InitialSessionState?.Modules ?? new List<string>()).ToArray()),
                ["Variables"] = ToJson(runspace?.SessionStateProxy.Variables, 0),
                ["Input"] = input == null ? null : ToJson(input, 0),
                ["Commands"] = new JArray(commands.Select(c => new JObject
                {
                    ["Text"] = c.CommandText,
                    ["IsScript"] = c.IsScript,
                    ["UseLocalScope"] = c.UseLocalScope,
                    ["Parameters"] = new JArray(c.Parameters.Select(p => new JObject { ["Name"] = p.Name, ["Value"] = ToJson(p.Value, 0) }))
                }))
            };
            var start = new ProcessStartInfo("dotnet", "\"" + Find() + "\"")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
                StandardOutputEncoding = System.Text.Encoding.UTF8
            };
            string reply, failure;
            using (var process = Process.Start(start))
            {
                started?.Invoke(process);
                var stderr = process.StandardError.ReadToEndAsync();
                var bytes = System.Text.Encoding.UTF8.GetBytes(request.ToString(Formatting.None));
                process.StandardInput.BaseStream.Write(bytes, 0, bytes.Length);
                process.StandardInput.Close();
                reply = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                failure = stderr.Result;
            }
            if (reply.Length == 0)
            {
                if (failure.Length == 0) throw new PipelineStoppedException();
                throw new RuntimeException("PowerShell failed: " + failure);
            }
            var answer = JObject.Parse(reply);
            var output = new Collection<PSObject>(answer["Output"].Select(o => o.Type == JTokenType.Null ? null : PSObject.AsPSObject(Rebuild(o, remote))).ToList());
            foreach (var e in answer["Errors"]) streams.Error.Add(new ErrorRecord(new RuntimeException((string)e), "PowerShellError", ErrorCategory.NotSpecified, null));
            foreach (var w in answer["Warnings"]) streams.Warning.Add(new WarningRecord((string)w));
            foreach (var v in answer["Verbose"]) streams.Verbose.Add(new VerboseRecord((string)v));
            foreach (var d in answer["Debug"]) streams.Debug.Add(new DebugRecord((string)d));
            if (answer["Terminating"].Type == JTokenType.String) throw new RuntimeException((string)answer["Terminating"]);
            return output;
        }

        /// <summary>A parameter value as the host reads it; nested objects to depth 4.</summary>
        private static JToken ToJson(object value, int depth)
        {
            if (value is PSObject ps) value = ps.BaseObject is PSCustomObject ? ps.Properties.ToDictionary(p => p.Name, p => p.Value) : ps.BaseObject;
            switch (value)
            {
                case null: return JValue.CreateNull();
                case string _: case bool _: case int _: case long _: case short _: case byte _: case double _: case float _: case decimal _:
                case uint _: case ulong _: case ushort _: case sbyte _:
                    return new JValue(value);
                case DateTime dt: return dt.ToString("o");
                case PSCredential c: return new JObject { ["@credential"] = new JObject { ["UserName"] = c.UserName, ["Password"] = Plain(c.Password) } };
                case SecureString s: return new JObject { ["@securestring"] = Plain(s) };
                case Enum _: case char _: case Guid _: case Uri _: case TimeSpan _: case Version _: return value.ToString();
            }
            if (depth >= 4) return value.ToString();
            if (value is IDictionary d)
            {
                var o = new JObject();
                foreach (DictionaryEntry e in d) o[e.Key.ToString()] = ToJson(e.Value, depth + 1);
                return o;
            }
            if (value is IEnumerable list) return new JArray(list.Cast<object>().Select(i => ToJson(i, depth + 1)));
            var props = new JObject();
            foreach (var p in value.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0)) props[p.Name] = ToJson(p.GetValue(value), depth + 1);
            return new JObject { ["@object"] = props };
        }

        private static string Plain(SecureString s) => s == null ? null : new NetworkCredential("", s).Password;

        /// <summary>An output value: a string, number or bool as itself, any other object as a PSObject.</summary>
        private static object Rebuild(JToken token, bool remote)
        {
            if (token is JValue v) return v.Value is long l && l >= int.MinValue && l <= int.MaxValue ? (int)l : v.Value;
            var o = (JObject)token;
            var typeNames = o["@t"].Select(t => (remote ? "Deserialized." : "") + t);
            if (o["@h"] is JObject h)
            {
                var table = new Hashtable();
                foreach (var p in h.Properties()) table[p.Name] = p.Value.Type == JTokenType.Null ? null : PSObject.AsPSObject(Rebuild(p.Value, remote));
                return new PSObject(table, typeNames, null, (string)o["@s"]);
            }
            if (o["@a"] is JArray a) return new PSObject(new ArrayList(a.Select(i => Rebuild(i, remote)).ToList()), typeNames, null, (string)o["@s"]);
            var properties = ((JObject)o["@p"]).Properties().Select(p =>
            {
                var value = Rebuild(p.Value, remote);
                return new PSPropertyInfo(p.Name, value is PSObject nested ? nested.TypeNames.FirstOrDefault() : value?.GetType().FullName ?? "System.Object", () => value);
            }).ToList();
            return new PSObject(new PSCustomObject(), typeNames, properties, (string)o["@s"]);
        }
    }

    /// <summary>The base object of an object that PowerShell built (a [pscustomobject], or any object rebuilt from its properties).</summary>
    public sealed class PSCustomObject
    {
        public override string ToString() => "";
    }

    public class PipelineStoppedException : RuntimeException
    {
        public PipelineStoppedException() : base("The pipeline has been stopped.") { }
    }
}
