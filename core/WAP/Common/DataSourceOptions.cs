/*
 * Describes how a parameter's data source is configured: whether a script is used, the script's
 * path, and which parameter names trigger a refresh. Equality compares the refresh list as a set.
 */
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.Common.PowerShell;

namespace SelbeLix.WAP.Common
{
    public class DataSourceOptions
    {
        public DataSourceOptions(bool isUseScriptDataSource = false, string scriptPath = null)
        {
            this.IsUseScriptDataSource = isUseScriptDataSource;
            this.ScriptPath = scriptPath;
            this.RefreshedByParameters = new List<string>();
        }

        public bool IsUseScriptDataSource { get; set; }

        public string ScriptPath { get; set; }

        public List<string> RefreshedByParameters { get; set; }

        public override bool Equals(object obj)
        {
            var v = obj as DataSourceOptions;
            if (v == null)
                return false;

            if (v.IsUseScriptDataSource != this.IsUseScriptDataSource)
                return false;

            if (v.ScriptPath != this.ScriptPath)
                return false;

            // Compares via the symmetric difference, so order and duplicates are ignored:
            // ["a","b"] equals ["b","a","a"], but ["a"] does not equal ["a","c"].
            if (v.RefreshedByParameters.Except(this.RefreshedByParameters).Union(this.RefreshedByParameters.Except(v.RefreshedByParameters)).Any())
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                int hash = this.IsUseScriptDataSource.GetHashCode();
                hash = hash * 397 ^ (ScriptPath != null ? ScriptPath.GetHashCode() : 0);
                hash = hash * 397 ^ (RefreshedByParameters != null ? RefreshedByParameters.GetHashCode() : 0);

                return hash;
            }
        }
    }
}
