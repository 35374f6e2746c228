/*
 * Supports running PowerShell scripts from files. FileScript describes a script file and its
 * parameters, PowershellValueSerializer turns .NET values into PowerShell literal text, and
 * RunspaceCacheItem keeps one reusable runspace. Text values pass through
 * InputTextSanitizer.Validate before being quoted, and lists are written as @('a','b'), the form
 * that CheckForMaliciousCharacters unpacks. A RunspaceCacheItem rebuilds its runspace when it is
 * missing, broken, closed or closing, and a ManualResetEvent holds other callers back during the
 * rebuild.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Reflection;
using System.Threading;

namespace SelbeLix.Infra.Common.PowerShell
{
    public class FileScript : FileBasedScriptBase
    {
        string _scriptFileName;

        public ParameterValues TemplateParams { get; set; }
        public bool IsAsyncCallback { get; set; }
        public string AsyncStateJson { get; set; }
        public string BaseDir { get; set; }


        public FileScript(
            ParameterValues templateParams,
            string baseDir,
            string scriptFileName,
            bool isAsyncCallback = false,
            string asyncStateJson = null)
        {
            // BaseDir is assigned before Init so that Init can add the lookup paths.
            this.BaseDir = baseDir;
            this.Init(
                templateParams,
                scriptFileName,
                isAsyncCallback,
                asyncStateJson);
        }

        private void Init(
            ParameterValues templateParams,
            string scriptFileName,
            bool isAsyncCallback,
            string asyncStateJson)
        {
            this._scriptFileName = scriptFileName;
            this.IsAsyncCallback = isAsyncCallback;
            if (!string.IsNullOrEmpty(asyncStateJson))
            {
                // Sanitizing removes characters rather than rejecting them, so state text with
                // quotes or semicolons is stored altered, e.g. "it's" becomes "its". A null or
                // empty state leaves AsyncStateJson unset.
                this.AsyncStateJson = InputTextSanitizer.GetSanitizedText(asyncStateJson);
            }
            this.TemplateParams = templateParams;
            this.IsAutoGenerateParamVariables = true;
            if (!string.IsNullOrEmpty(this.BaseDir))
            {
                // BaseDir and its Scriptlets subfolder are added in that order; with no BaseDir,
                // no lookup path is added here.
                this.ScriptLookupPaths.Add(this.BaseDir);
                this.ScriptLookupPaths.Add(System.IO.Path.Combine(this.BaseDir, "Scriptlets"));
            }
        }

        protected internal override string ScriptFile
        {
            get { return _scriptFileName; }
        }

    }

    internal class PowershellValueSerializer
    {
        public const string NULL = "$null";

        public PowershellValueSerializer()
        {
        }

        public string GetStringValue(object p, string pName)
        {
            // Unlike the string overload, an empty text form passes this check and renders as ''.
            if (p == null) return NULL;

            var v = p.ToString();
            // With the current character sets, Validate throws on any single quote, so the value
            // is wrapped without escaping.
            InputTextSanitizer.Validate(v, pName);

            return "'" + v + "'";
        }

        public string GetStringValue(string p, string pName)
        {
            // Null and empty strings both render as $null, not ''.
            if (string.IsNullOrEmpty(p)) return NULL;

            InputTextSanitizer.Validate(p, pName);
            return "'" + p + "'";
        }

        public string GetStringValue(bool isTrue)
        {
            return (isTrue ? "$true" : "$false");
        }

        public string GetNumberValue(int v) { return v.ToString(); }
        /// <summary>
        /// Uses the invariant culture, so a decimal like 1.5 always renders as "1.5". A null
        /// value throws here.
        /// </summary>
        public string GetNumberValue(object v) { return ((IFormattable)v).ToString(null, CultureInfo.InvariantCulture); }
        public string GetNumberValue(long v) { return v.ToString(); }
        public string GetNumberValue(decimal v) { return v.ToString(CultureInfo.InvariantCulture); }

        public bool TrySerializeType(Type type, string pName, object v, out string result)
        {
            if (type == typeof(int) ||
                type == typeof(short) ||
                type == typeof(long) ||
                type == typeof(decimal) ||
                type == typeof(float))
            {
                result = this.GetNumberValue(v);
                return true;
            }

            if( type== typeof(string) )
            {
                result = this.GetStringValue( (string)v, pName );
                return true;
            }

            // These values are quoted in their ToString form; DateTime uses the current culture's
            // format.
            if (
                type == typeof(Guid) ||
                type == typeof(DateTime) ||
                type == typeof(TimeSpan) ||
                type.IsEnum
                )
            {
                result = this.GetStringValue( v, pName);
                return true;
            }

            if (type == typeof(bool))
            {
                result = this.GetStringValue((bool)v);
                return true;
            }

            // Each element goes through the string overload, so null or empty elements become
            // $null, e.g. ["a", ""] gives @('a',$null).
            if (typeof(IEnumerable<string>).IsAssignableFrom(type)) // List of strings
            {
                if(v==null)
                {
                    result = NULL;
                    return true;
                }

                var enu = (IEnumerable<string>)v;
                var e = string.Join(",", enu.Select( s=> this.GetStringValue(s, pName) )  );
                result = "@(" + e + ")";

                return true;
            }

            // Other types are not handled here; callers get false and a null result.
            result = null;
            return false;
        }
    }

    /// <summary>
    /// Holds one runspace, created on the first CheckAndGetRunspace and then owned and disposed by
    /// this item.
    /// </summary>
    class RunspaceCacheItem : IDisposable
    {
        bool _isDisposed;

        public int ThreadId { get; set; }
        public object ItemLock { get; set; }
        public ManualResetEvent Signal { get; set; }
        public Runspace Runspace { get; set; }

        public RunspaceCacheItem(int threadId)
        {
            this.ThreadId = threadId;
            this.ItemLock = new object();
            this.Signal = new ManualResetEvent(true);
        }

        private Runspace CreateRunspace(WSManConnectionInfo conn)
        {
            Runspace ret = null;

            // A null connection gives a local runspace; otherwise a remote runspace over WSMan.
            // Either is opened before being returned.
            if (conn == null)
            {
                ret = RunspaceFactory.CreateRunspace();
            }
            else
            {
                ret = RunspaceFactory.CreateRunspace(conn);
            }

            ret.Open();

            return ret;
        }

        public Runspace CheckAndGetRunspace(WSManConnectionInfo connectionInfo)
        {
            // Waiting first stops callers from reading Runspace while another thread replaces it.
            // A valid runspace is then returned without taking the lock.
            this.Signal.WaitOne();
            if (!this.IsRunspaceNotValid()) return Runspace;

            lock (this.ItemLock)
            {
                // The check is repeated under the lock, so callers queued behind a rebuild reuse
                // the new runspace instead of building another.
                if (this.IsRunspaceNotValid())
                {
                    try
                    {
                        this.Signal.Reset();
                        // If creation throws, the old runspace stays in place, and the finally
                        // block still sets the signal so waiters are released.
                        var r = this.CreateRunspace(connectionInfo);

                        if (this.Runspace != null)
                        {
                            try
                            {
                                this.Runspace.Dispose();
                            }
                            catch (Exception ) { }
                        }

                        this.Runspace = r;
                    }
                    finally
                    {
                        this.Signal.Set();
                    }
                }
            }

            return this.Runspace;
        }

        private bool IsRunspaceNotValid()
        {
            // Invalid means missing, Broken, Closed or Closing. When Runspace is null the first
            // clause is already true, so the Closing check after || is not evaluated.
            return  !(
                        this.Runspace != null
                        && this.Runspace.RunspaceStateInfo.State != RunspaceState.Broken
                        && this.Runspace.RunspaceStateInfo.State != RunspaceState.Closed
                    )
                    ||
                    this.Runspace.RunspaceStateInfo.State == RunspaceState.Closing;
        }

        public void Dispose()
        {
            // The flag makes repeated calls do nothing; errors while disposing either resource are
            // ignored.
            if (this._isDisposed) return;

            if (this.Signal != null)
            {
                try
                {
                    this.Signal.Dispose();
                }
                catch( System.Exception ){}
                this.Signal = null;
            }

            if (this.Runspace != null)
            {
                try
                {
                    this.Runspace.Dispose();
                }
                catch( System.Exception ){}
                this.Runspace = null;
            }

            this._isDisposed = true;
        }
    }
}
