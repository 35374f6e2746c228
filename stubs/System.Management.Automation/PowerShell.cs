// Stand-in for System.Management.Automation.PowerShell: there is no PowerShell engine on Mono.
// Invoke records the commands and scripts that were built (ScriptLog), then runs them in real PowerShell, a host
// process (HostProcess.cs); a script meant for another machine (WSManConnectionInfo) runs on this one.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation.Runspaces;

namespace System.Management.Automation
{
    public sealed class PowerShell : IDisposable
    {
        private PowerShell() { }

        public static PowerShell Create() => new PowerShell();

        public PSCommand Commands { get; set; } = new PSCommand();
        public Runspace Runspace { get; set; }
        public RunspacePool RunspacePool { get; set; }
        public PSDataStreams Streams { get; } = new PSDataStreams();
        public bool HadErrors => Streams.Error.Count > 0;

        public PowerShell AddScript(string script) { Commands.AddScript(script); return this; }
        public PowerShell AddScript(string script, bool useLocalScope) { Commands.AddScript(script, useLocalScope); return this; }
        public PowerShell AddCommand(string cmdlet) { Commands.AddCommand(cmdlet); return this; }
        public PowerShell AddParameter(string parameterName, object value) { Commands.AddParameter(parameterName, value); return this; }
        public PowerShell AddParameter(string parameterName) { Commands.AddParameter(parameterName, true); return this; }

        public PowerShell AddParameters(System.Collections.IDictionary parameters)
        {
            foreach (System.Collections.DictionaryEntry p in parameters) AddParameter(p.Key.ToString(), p.Value);
            return this;
        }

        public PowerShell AddParameters(System.Collections.IList parameters)
        {
            foreach (var p in parameters) Commands.AddArgument(p);
            return this;
        }

        private Diagnostics.Process running;

        public Collection<PSObject> Invoke() => Invoke(null);

        public Collection<PSObject> Invoke(IEnumerable<object> input)
        {
            var target = Runspace?.ConnectionInfo ?? RunspacePool?.ConnectionInfo;
            ScriptLog.Record(target, Commands.Commands);
            try
            {
                return HostProcess.Invoke(Commands.Commands, input, Runspace, target != null, Streams, p => { lock (this) running = p; });
            }
            finally { lock (this) running = null; }
        }

        public void Invoke<T>(IEnumerable<object> input, PSDataCollection<T> output)
        {
            foreach (var o in Invoke(input)) output.Add(o == null || o is T ? (T)(object)o : (T)o.BaseObject);
        }

        /// <summary>Ends the host process of a running Invoke, which then throws PipelineStoppedException.</summary>
        public void Stop()
        {
            lock (this)
            {
                try { running?.Kill(); } catch (InvalidOperationException) { }
            }
        }

        public IAsyncResult BeginStop(AsyncCallback callback, object state)
        {
            Stop();
            var done = System.Threading.Tasks.Task.FromResult(state);
            callback?.Invoke(done);
            return done;
        }

        public void Dispose() { }
    }

    /// <summary>The commands of a PowerShell instance.</summary>
    public sealed class PSCommand
    {
        public CommandCollection Commands { get; } = new CommandCollection();

        public PSCommand AddScript(string script) => AddScript(script, false);

        public PSCommand AddScript(string script, bool useLocalScope)
        {
            Commands.Add(new Command(script, true, useLocalScope));
            return this;
        }

        public PSCommand AddCommand(string command)
        {
            Commands.Add(new Command(command));
            return this;
        }

        public PSCommand AddCommand(Command command)
        {
            Commands.Add(command);
            return this;
        }

        public PSCommand AddParameter(string parameterName, object value)
        {
            if (Commands.Count == 0) throw new InvalidOperationException("A command is required to add a parameter.");
            Commands[Commands.Count - 1].Parameters.Add(parameterName, value);
            return this;
        }

        public PSCommand AddArgument(object value)
        {
            if (Commands.Count == 0) throw new InvalidOperationException("A command is required to add an argument.");
            Commands[Commands.Count - 1].Parameters.Add(new CommandParameter(null, value));
            return this;
        }

        public void Clear() => Commands.Clear();
    }

    /// <summary>Every script and command the stand-in was asked to run, newest last, with the machine it was meant for.</summary>
    public static class ScriptLog
    {
        private static readonly List<string> entries = new List<string>();

        public static IList<string> Entries { get { lock (entries) return entries.ToArray(); } }

        internal static void Record(RunspaceConnectionInfo target, IEnumerable<Command> commands)
        {
            var machine = target?.ComputerName ?? "localhost";
            lock (entries)
            {
                foreach (var c in commands) entries.Add(machine + ": " + c);
            }
        }
    }
}
