// Stand-in for System.Management.Automation.Runspaces (runspaces, runspace pools, pipelines, WSMan
// connection info) of Windows PowerShell, which has no runtime on Mono. A runspace only keeps its
// state and variables; a pipeline records its commands (ScriptLog) and runs them in real PowerShell (HostProcess.cs).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation.Host;

namespace System.Management.Automation.Runspaces
{
    public enum RunspaceState { BeforeOpen = 0, Opening = 1, Opened = 2, Closed = 3, Closing = 4, Broken = 5, Disconnecting = 6, Disconnected = 7, Connecting = 8 }

    public enum RunspacePoolState { BeforeOpen = 0, Opening = 1, Opened = 2, Closed = 3, Closing = 4, Broken = 5, Disconnecting = 6, Disconnected = 7, Connecting = 8 }

    public enum PSThreadOptions { Default = 0, UseNewThread = 1, ReuseThread = 2, UseCurrentThread = 3 }

    public enum AuthenticationMechanism { Default = 0, Basic = 1, Negotiate = 2, NegotiateWithImplicitCredential = 3, Credssp = 4, Digest = 5, Kerberos = 6 }

    public sealed class RunspaceStateInfo
    {
        internal RunspaceStateInfo(RunspaceState state) { State = state; }
        public RunspaceState State { get; }
        public override string ToString() => State.ToString();
    }

    public sealed class RunspacePoolStateInfo
    {
        internal RunspacePoolStateInfo(RunspacePoolState state) { State = state; }
        public RunspacePoolState State { get; }
    }

    public sealed class RunspacePoolStateChangedEventArgs : EventArgs
    {
        internal RunspacePoolStateChangedEventArgs(RunspacePoolState state) { RunspacePoolStateInfo = new RunspacePoolStateInfo(state); }
        public RunspacePoolStateInfo RunspacePoolStateInfo { get; }
    }

    public class InvalidRunspaceStateException : RuntimeException
    {
        public InvalidRunspaceStateException(string message) : base(message) { }
    }

    public class InvalidRunspacePoolStateException : RuntimeException
    {
        public InvalidRunspacePoolStateException(string message) : base(message) { }
    }

    public abstract class RunspaceConnectionInfo
    {
        public abstract string ComputerName { get; set; }
        public abstract PSCredential Credential { get; set; }
        public abstract AuthenticationMechanism AuthenticationMechanism { get; set; }
        public int OpenTimeout { get; set; } = 180000;
        public int OperationTimeout { get; set; } = 180000;
        public int IdleTimeout { get; set; } = -1;
    }

    public sealed class WSManConnectionInfo : RunspaceConnectionInfo
    {
        public WSManConnectionInfo() : this(false, "localhost", 5985, "/wsman", "http://schemas.microsoft.com/powershell/Microsoft.PowerShell", null) { }

        public WSManConnectionInfo(bool useSsl, string computerName, int port, string appName, string shellUri, PSCredential credential)
        {
            UseSsl = useSsl;
            ComputerName = computerName;
            Port = port;
            AppName = appName;
            ShellUri = shellUri;
            Credential = credential;
        }

        public WSManConnectionInfo(Uri uri, string shellUri, PSCredential credential)
            : this(uri.Scheme == Uri.UriSchemeHttps, uri.Host, uri.Port, uri.AbsolutePath, shellUri, credential) { }

        public override string ComputerName { get; set; }
        public override PSCredential Credential { get; set; }
        public override AuthenticationMechanism AuthenticationMechanism { get; set; }
        public bool UseSsl { get; set; }
        public int Port { get; set; }
        public string AppName { get; set; }
        public string ShellUri { get; set; }
        public bool UseCompression { get; set; }
        public bool SkipCACheck { get; set; }
        public bool SkipCNCheck { get; set; }
        public bool SkipRevocationCheck { get; set; }
    }

    public sealed class InitialSessionState
    {
        private InitialSessionState() { }

        /// <summary>
        /// Both methods return the same empty state, which only collects the module names passed to
        /// ImportPSModule. In the real library, CreateDefault and CreateDefault2 differ in which
        /// built-in commands and providers they load.
        /// </summary>
        public static InitialSessionState CreateDefault() => new InitialSessionState();
        public static InitialSessionState CreateDefault2() => new InitialSessionState();

        public PSLanguageMode LanguageMode { get; set; }
        public List<string> Modules { get; } = new List<string>();

        public void ImportPSModule(params string[] name) => Modules.AddRange(name);
    }

    public class Runspace : IDisposable
    {
        internal Runspace(PSHost host, RunspaceConnectionInfo connectionInfo, InitialSessionState initialSessionState)
        {
            Host = host;
            ConnectionInfo = connectionInfo;
            InitialSessionState = initialSessionState;
        }

        public Guid InstanceId { get; } = Guid.NewGuid();
        public PSHost Host { get; }
        public RunspaceConnectionInfo ConnectionInfo { get; }
        public InitialSessionState InitialSessionState { get; }
        public RunspaceStateInfo RunspaceStateInfo { get; private set; } = new RunspaceStateInfo(RunspaceState.BeforeOpen);
        public SessionStateProxy SessionStateProxy { get; } = new SessionStateProxy();
        public Version Version { get; } = new Version(5, 1);
        public PSThreadOptions ThreadOptions { get; set; }

        /// <summary>
        /// Open only moves the state from BeforeOpen to Opened. It loads no session state and opens
        /// no remote connection. The real Runspace passes through Opening and builds its session
        /// first.
        /// </summary>
        public void Open()
        {
            if (RunspaceStateInfo.State != RunspaceState.BeforeOpen)
                throw new InvalidRunspaceStateException("The runspace cannot be opened in state " + RunspaceStateInfo.State + ".");
            RunspaceStateInfo = new RunspaceStateInfo(RunspaceState.Opened);
        }

        public void Close() => RunspaceStateInfo = new RunspaceStateInfo(RunspaceState.Closed);

        public Pipeline CreatePipeline() => new Pipeline(this);

        public Pipeline CreatePipeline(string command)
        {
            var p = new Pipeline(this);
            p.Commands.AddScript(command);
            return p;
        }

        public void Dispose() => Close();
    }

    public sealed class RunspacePool : IDisposable
    {
        internal RunspacePool(int minRunspaces, int maxRunspaces, RunspaceConnectionInfo connectionInfo, PSHost host)
        {
            MinRunspaces = minRunspaces;
            MaxRunspaces = maxRunspaces;
            ConnectionInfo = connectionInfo;
            Host = host;
        }

        public event EventHandler<RunspacePoolStateChangedEventArgs> StateChanged;

        public int MinRunspaces { get; }
        public int MaxRunspaces { get; }
        public RunspaceConnectionInfo ConnectionInfo { get; }
        public PSHost Host { get; }
        public PSThreadOptions ThreadOptions { get; set; }
        public RunspacePoolStateInfo RunspacePoolStateInfo { get; private set; } = new RunspacePoolStateInfo(RunspacePoolState.BeforeOpen);

        private void SetState(RunspacePoolState state)
        {
            RunspacePoolStateInfo = new RunspacePoolStateInfo(state);
            StateChanged?.Invoke(this, new RunspacePoolStateChangedEventArgs(state));
        }

        /// <summary>
        /// Opening creates no runspaces, whatever MinRunspaces is. It raises StateChanged once, for
        /// Opened. The real pool first creates its minimum number of runspaces.
        /// </summary>
        public void Open()
        {
            if (RunspacePoolStateInfo.State != RunspacePoolState.BeforeOpen)
                throw new InvalidRunspacePoolStateException("The runspace pool cannot be opened in state " + RunspacePoolStateInfo.State + ".");
            SetState(RunspacePoolState.Opened);
        }

        public void Close()
        {
            if (RunspacePoolStateInfo.State != RunspacePoolState.Closed) SetState(RunspacePoolState.Closed);
        }

        public void Dispose() => Close();
    }

    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace() => new Runspace(null, null, InitialSessionState.CreateDefault());
        public static Runspace CreateRunspace(PSHost host) => new Runspace(host, null, InitialSessionState.CreateDefault());
        public static Runspace CreateRunspace(InitialSessionState initialSessionState) => new Runspace(null, null, initialSessionState);
        public static Runspace CreateRunspace(RunspaceConnectionInfo connectionInfo) => new Runspace(null, connectionInfo, null);
        public static Runspace CreateRunspace(PSHost host, RunspaceConnectionInfo connectionInfo) => new Runspace(host, connectionInfo, null);

        public static RunspacePool CreateRunspacePool(int minRunspaces, int maxRunspaces) => new RunspacePool(minRunspaces, maxRunspaces, null, null);
        public static RunspacePool CreateRunspacePool(int minRunspaces, int maxRunspaces, PSHost host) => new RunspacePool(minRunspaces, maxRunspaces, null, host);
        public static RunspacePool CreateRunspacePool(int minRunspaces, int maxRunspaces, RunspaceConnectionInfo connectionInfo) => new RunspacePool(minRunspaces, maxRunspaces, connectionInfo, null);
        public static RunspacePool CreateRunspacePool(int minRunspaces, int maxRunspaces, RunspaceConnectionInfo connectionInfo, PSHost host) => new RunspacePool(minRunspaces, maxRunspaces, connectionInfo, host);
    }

    public sealed class CommandParameter
    {
        public CommandParameter(string name) : this(name, null) { }
        public CommandParameter(string name, object value) { Name = name; Value = value; }
        public string Name { get; }
        public object Value { get; }
    }

    public sealed class CommandParameterCollection : Collection<CommandParameter>
    {
        public void Add(string name) => Add(new CommandParameter(name));
        public void Add(string name, object value) => Add(new CommandParameter(name, value));
    }

    public sealed class Command
    {
        public Command(string command) : this(command, false, false) { }
        public Command(string command, bool isScript) : this(command, isScript, false) { }

        public Command(string command, bool isScript, bool useLocalScope)
        {
            CommandText = command;
            IsScript = isScript;
            UseLocalScope = useLocalScope;
        }

        public string CommandText { get; }
        public bool IsScript { get; }
        public bool UseLocalScope { get; }
        public CommandParameterCollection Parameters { get; } = new CommandParameterCollection();

        /// <summary>
        /// ToString appends the parameters to the command text, for example "Get-Item -Path C:\x".
        /// The real Command.ToString gives only CommandText.
        /// </summary>
        public override string ToString() =>
            CommandText + string.Concat(Parameters.Select(p => p.Name == null ? " " + p.Value : " -" + p.Name + (p.Value == null ? "" : " " + p.Value)));
    }

    public sealed class CommandCollection : Collection<Command>
    {
        public void Add(string command) => Add(new Command(command));
        public void AddScript(string scriptContents) => Add(new Command(scriptContents, true));
        public void AddScript(string scriptContents, bool useLocalScope) => Add(new Command(scriptContents, true, useLocalScope));
    }

    public sealed class PipelineReader<T>
    {
        private readonly Queue<T> items = new Queue<T>();

        public int Count => items.Count;
        /// <summary>
        /// EndOfPipeline is true whenever the queue is empty, even before the pipeline has run. In
        /// the real reader it is true only once the pipeline has closed the stream and every item
        /// has been read.
        /// </summary>
        public bool EndOfPipeline => items.Count == 0;

        internal void Write(T item) => items.Enqueue(item);

        public Collection<T> ReadToEnd()
        {
            var all = new Collection<T>(items.ToList());
            items.Clear();
            return all;
        }
    }

    public sealed class Pipeline : IDisposable
    {
        internal Pipeline(Runspace runspace) { Runspace = runspace; }

        public Runspace Runspace { get; }
        public CommandCollection Commands { get; } = new CommandCollection();
        public PipelineReader<object> Error { get; } = new PipelineReader<object>();
        public bool HadErrors => Error.Count > 0;

        /// <summary>
        /// The same pipeline can be invoked again here. The real Pipeline allows one invocation and
        /// throws InvalidPipelineStateException on a second.
        /// </summary>
        public Collection<PSObject> Invoke()
        {
            if (Runspace.RunspaceStateInfo.State != RunspaceState.Opened)
                throw new InvalidRunspaceStateException("The runspace is not open.");
            ScriptLog.Record(Runspace.ConnectionInfo, Commands);
            var streams = new PSDataStreams();
            try { return HostProcess.Invoke(Commands, null, Runspace, Runspace.ConnectionInfo != null, streams, null); }
            finally { foreach (var e in streams.Error) Error.Write(e); }
        }

        public void Dispose() { }
    }
}
