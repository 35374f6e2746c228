// The PowerShell host process of the System.Management.Automation stand-in (Windows PowerShell's hosting API has no runtime
// on Mono): real PowerShell, the served Microsoft.PowerShell.SDK on .NET 10. The stand-in starts it once per Invoke
// (`dotnet PowerShellHost.dll`) and writes one request to its stdin:
//   {"WorkingDirectory": "...", "Modules": [...], "Variables": {...}, "Input": [...],
//    "Commands": [{"Text": "...", "IsScript": true, "UseLocalScope": false, "Parameters": [{"Name": "n" or null, "Value": ...}]}]}
// A value is a JSON string, number, bool, null, array or object (a hashtable); {"@credential": {"UserName", "Password"}}
// is a PSCredential, {"@securestring": "..."} a SecureString, {"@object": {...}} a custom object.
// It runs the commands in one pipeline and writes the reply to stdout:
//   {"Output": [...], "Errors": [...], "Terminating": "..." or null, "Warnings": [...], "Verbose": [...], "Debug": [...]}
// An output value is a string, number or bool as itself, any other object {"@t": type names, "@s": ToString(),
// "@p": {property: value}}, a hashtable {"@t", "@s", "@h": {key: value}}, a list {"@t", "@s", "@a": [...]}.
// The Modules folder beside this program (stubs/PowerShellModules) comes first on PSModulePath.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Text.Json;
using System.Text.Json.Nodes;

var request = JsonNode.Parse(Console.In.ReadToEnd())!.AsObject();
var modules = Path.Combine(AppContext.BaseDirectory, "Modules");
Environment.SetEnvironmentVariable("PSModulePath", modules + Path.PathSeparator + Environment.GetEnvironmentVariable("PSModulePath"));
var iss = InitialSessionState.CreateDefault();
foreach (var m in request["Modules"]?.AsArray() ?? new JsonArray()) iss.ImportPSModule(m!.GetValue<string>());
foreach (var v in request["Variables"]?.AsObject() ?? new JsonObject())
    iss.Variables.Add(new SessionStateVariableEntry(v.Key, FromJson(v.Value), null));
var wd = request["WorkingDirectory"]?.GetValue<string>();
if (wd != null && Directory.Exists(wd)) Environment.CurrentDirectory = wd;

var reply = new JsonObject();
using (var ps = PowerShell.Create(iss))
{
    foreach (var c in request["Commands"]!.AsArray())
    {
        var text = c!["Text"]!.GetValue<string>();
        if (c["IsScript"]!.GetValue<bool>()) ps.AddScript(text, c["UseLocalScope"]!.GetValue<bool>());
        else ps.AddCommand(text, c["UseLocalScope"]!.GetValue<bool>());
        foreach (var p in c["Parameters"]!.AsArray())
        {
            var name = p!["Name"]?.GetValue<string>();
            if (name == null) ps.AddArgument(FromJson(p["Value"]));
            else ps.AddParameter(name, FromJson(p["Value"]));
        }
    }
    var output = new PSDataCollection<PSObject>();
    string terminating = null;
    try
    {
        var input = request["Input"]?.AsArray().Select(FromJson).ToList();
        ps.Invoke(input, output);
    }
    catch (Exception e) { terminating = (e as IContainsErrorRecord)?.ErrorRecord?.ToString() ?? e.Message; }
    reply["Output"] = new JsonArray(output.Select(o => ToJson(o, 0)).ToArray());
    reply["Errors"] = new JsonArray(ps.Streams.Error.Select(e => (JsonNode)e.ToString()).ToArray());
    reply["Terminating"] = terminating;
    reply["Warnings"] = new JsonArray(ps.Streams.Warning.Select(e => (JsonNode)e.Message).ToArray());
    reply["Verbose"] = new JsonArray(ps.Streams.Verbose.Select(e => (JsonNode)e.Message).ToArray());
    reply["Debug"] = new JsonArray(ps.Streams.Debug.Select(e => (JsonNode)e.Message).ToArray());
}
Console.Out.Write(reply.ToJsonString());

static object FromJson(JsonNode node)
{
    switch (node)
    {
        case null: return null;
        case JsonArray a: return a.Select(FromJson).ToArray();
        case JsonObject o when o["@credential"] is JsonObject cred:
            return new PSCredential(cred["UserName"]!.GetValue<string>(), Secure(cred["Password"]?.GetValue<string>()));
        case JsonObject o when o.ContainsKey("@securestring"): return Secure(o["@securestring"]?.GetValue<string>());
        case JsonObject o when o["@object"] is JsonObject props:
            var obj = new PSObject();
            foreach (var p in props) obj.Properties.Add(new PSNoteProperty(p.Key, FromJson(p.Value)));
            return obj;
        case JsonObject o:
            var table = new Hashtable(StringComparer.OrdinalIgnoreCase);
            foreach (var p in o) table[p.Key] = FromJson(p.Value);
            return table;
    }
    var e = node.GetValue<JsonElement>();
    return e.ValueKind switch
    {
        JsonValueKind.String => e.GetString(),
        JsonValueKind.True => true,
        JsonValueKind.False => false,
        _ => e.TryGetInt32(out var i) ? i : e.TryGetInt64(out var l) ? l : e.TryGetDecimal(out var d) ? d : e.GetDouble()
    };
}

static SecureString Secure(string text)
{
    var s = new SecureString();
    foreach (var ch in text ?? "") s.AppendChar(ch);
    return s;
}

// Nested objects cross to depth 3; deeper ones, and values such as dates, GUIDs and enums, as their ToString().
static JsonNode ToJson(object value, int depth)
{
    var ps = value as PSObject;
    var o = ps?.BaseObject ?? value;
    switch (o)
    {
        case null: return null;
        case string s: return s;
        case bool b: return b;
        case int or long or short or byte or sbyte or ushort or uint or ulong or decimal: return JsonValue.Create(Convert.ToDecimal(o));
        case double or float: return JsonValue.Create(Convert.ToDouble(o));
    }
    ps ??= PSObject.AsPSObject(value);
    if (depth >= 3 || o is DateTime || o is DateTimeOffset || o is TimeSpan || o is Guid || o is Enum || o is char || o is Uri || o is Version)
        return ps.ToString();
    var result = new JsonObject { ["@t"] = new JsonArray(ps.TypeNames.Select(t => (JsonNode)t).ToArray()), ["@s"] = ps.ToString() };
    if (o is IDictionary d)
    {
        var entries = new JsonObject();
        foreach (DictionaryEntry e in d) entries[e.Key.ToString()!] = ToJson(e.Value, depth + 1);
        result["@h"] = entries;
    }
    else if (o is IEnumerable list)
        result["@a"] = new JsonArray(list.Cast<object>().Select(i => ToJson(i, depth + 1)).ToArray());
    else
    {
        var props = new JsonObject();
        foreach (var p in ps.Properties)
        {
            object v;
            try { v = p.Value; } catch { v = null; }
            props[p.Name] = ToJson(v, depth + 1);
        }
        result["@p"] = props;
    }
    return result;
}
