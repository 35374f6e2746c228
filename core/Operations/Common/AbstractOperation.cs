/*
 * Base class for operations driven by string key/value input parameters. The constructor stores
 * the parameters, rewrites whole-value references such as "@Other@" to another parameter's value
 * or to a generated file path, and then passes the instance and the rewritten parameters to
 * DataMapper.FillProperties. Subclasses implement Execute and GetAsyncResult. They can also
 * substitute "@key@" tokens inside text with ProcessParameters, echo the inputs with
 * GetInputParamValues and read single values with GetParam.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using SelbeLix.WAP.Common;

namespace SelbeLix.Operations.Common
{
    public abstract class AbstractOperation : IOperation
    {
        public long DeploymentId { get; set; }

        public long OperationId { get; set; }

        public JsonParameters InputParameters { get; set; }

        protected AbstractOperation(JsonParameters inputParameters)
        {
            this.InputParameters = inputParameters;
            this.ProcessInputParameters();
            this.FillProperties();
        }

        protected void FillProperties()
        {
            if (this.InputParameters != null)
            {
                DataMapper.FillProperties(this, this.InputParameters);
            }
        }

        /// <summary>
        /// Get input parameter values to be returned for the activity result
        /// </summary>
        /// <returns>The input parameter values; otherwise, this operation has no input parameter</returns>
        protected virtual ParameterValues GetInputParamValues()
        {
            var parameterValues = new ParameterValues();
            if (this.InputParameters != null)
            {
                foreach (KeyValuePair<string, string> kvp in this.InputParameters)
                {
                    // Keeps only the first entry for a given name, and every echoed value is typed
                    // as "string".
                    if (!parameterValues.Values.Exists((v) => { return v.Name == kvp.Key; }))
                    {
                        parameterValues.Values.Add(new ParamVal { Name = kvp.Key, Type = "string", Value = kvp.Value });
                    }
                }
            }

            return parameterValues;
        }

        #region Parameters processing

        protected virtual string ProcessParameters(string source)
        {
            if (string.IsNullOrEmpty(source))
            {
                return source;
            }

            string processedSource = source;
            // Each key becomes a case-insensitive regex pattern and each value a regex
            // replacement, so "Hi @Name@" with Name=World gives "Hi World". Regex metacharacters
            // in a key, or "$" in a value, are interpreted by Regex.
            foreach (KeyValuePair<string, string> iKvp in this.InputParameters)
            {
                string iKey = string.Format("@{0}@", iKvp.Key);
                string iValue = iKvp.Value;
                processedSource = Regex.Replace(processedSource, iKey, iValue, RegexOptions.IgnoreCase);
            }

            return processedSource;
        }

        protected void ProcessInputParameters()
        {
            if (this.InputParameters == null)
            {
                return;
            }

            string paramRef; 
            JsonParameters newParams = new JsonParameters();

            Dictionary<string, string> filenameMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, string> kvp in this.InputParameters)
            {
                // Only whole values of at least two characters wrapped in '@' count as references;
                // "@Server@" yields paramRef "Server".
                if (string.IsNullOrEmpty(kvp.Value) || kvp.Value.Length < 2 || !kvp.Value.StartsWith("@") || !kvp.Value.EndsWith("@"))
                {
                    continue;
                }

                paramRef = kvp.Value.Remove(0, 1);
                paramRef = paramRef.Remove(paramRef.Length - 1, 1);

                // Resolution is one level against the original values: with A="@B@" and B="@C@", A
                // becomes "@C@", not C's value.
                if (this.InputParameters.ContainsKey(paramRef))
                {
                    if (newParams.ContainsKey(kvp.Key))
                    {
                        newParams[kvp.Key] = this.InputParameters[paramRef];
                    }
                    else
                    {
                        newParams.Add(kvp.Key, this.InputParameters[paramRef]);
                    }
                }
                else if (paramRef.StartsWith("$random(", StringComparison.OrdinalIgnoreCase) && paramRef.EndsWith(".txt)", StringComparison.OrdinalIgnoreCase))   // Random() function
                {
                    if (!filenameMap.ContainsKey(paramRef))
                    {
                        string currentDir = this.GetCurrentDirectory();
                        string fileName = Path.GetFileName(Path.GetTempFileName());
                        filenameMap.Add(paramRef, Path.Combine(currentDir, fileName));
                    }

                    if (newParams.ContainsKey(kvp.Key))
                    {
                        newParams[kvp.Key] = filenameMap[paramRef];
                    }
                    else
                    {
                        newParams.Add(kvp.Key, filenameMap[paramRef]);
                    }
                }
            }

            // Updates are applied after the loop, so references read unmodified values and the
            // enumerated collection is not changed mid-loop.
            foreach (KeyValuePair<string, string> kvp in newParams)
            {
                if (this.InputParameters.ContainsKey(kvp.Key))
                {
                    this.InputParameters[kvp.Key] = kvp.Value;
                }
            }
        }

        /// <summary>
        /// Supplies the base directory for the generated $random paths. Subclasses may override it.
        /// </summary>
        protected virtual string GetCurrentDirectory()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        #endregion

        #region Static methods

        public static bool IsSuccessStatusCode(HttpStatusCode statusCode)
        {
            // Covers the 2xx range inclusively, so 204 returns true and 302 returns false.
            return (int)statusCode >= 200 && (int)statusCode <= 299;
        }

        #endregion

        public abstract OperationResult Execute();

        public abstract OperationResult GetAsyncResult(string asyncState);

        #region Helpers

        protected string GetParam(string paramName)
        {
            // A missing name returns null instead of throwing.
            if (!this.InputParameters.ContainsKey(paramName))
            {
                return null;
            }

            return this.InputParameters[paramName];
        }

        #endregion
    }
}
