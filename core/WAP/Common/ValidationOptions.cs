/*
 * Holds the input-validation settings: whether to validate, a script path, and the parameter names
 * that trigger a refresh, compared by value.
 */
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.Common.PowerShell;

namespace SelbeLix.WAP.Common
{
    public class ValidationOptions
    {
        private bool isValidateInput;
        private string scriptPath;
        private List<string> refreshedByParameters;

        public ValidationOptions(bool isValidateInput = false, string scriptPath = null)
        {
            IsValidateInput = isValidateInput;
            ScriptPath = scriptPath;
            RefreshedByParameters = new List<string>();
        }

        public bool IsValidateInput
        {
            get { return isValidateInput; }
            set { isValidateInput = value; }
        }

        public string ScriptPath
        {
            get { return scriptPath; }
            set { scriptPath = value; }
        }

        public List<string> RefreshedByParameters
        {
            get { return refreshedByParameters; }
            set { refreshedByParameters = value; }
        }

        /// <summary>
        /// RefreshedByParameters is compared as a set through the symmetric difference, so order
        /// and duplicates are ignored and [a,b] equals [b,a,a]. A null list on either side throws.
        /// </summary>
        public override bool Equals(object obj)
        {
            var o = obj as ValidationOptions;
            if (o == null)
                return false;

            return o.IsValidateInput == IsValidateInput && o.ScriptPath == ScriptPath &&
                   !o.RefreshedByParameters.Except(RefreshedByParameters)
                       .Union(RefreshedByParameters.Except(o.RefreshedByParameters))
                       .Any();
        }

        /// <summary>
        /// Distinct matters because XOR-ing a repeated name cancels it out, so [a,a] would
        /// otherwise hash like an empty list while Equals still counts it as [a].
        /// </summary>
        public override int GetHashCode()
        {
            // The list is hashed by its distinct contents, ignoring order, so that options
            // that Equals treats as equal give the same hash code.
            return ((IsValidateInput.GetHashCode()*397) ^ (ScriptPath!=null? ScriptPath.GetHashCode():0)) * 397 ^ (RefreshedByParameters!=null? RefreshedByParameters.Distinct().Aggregate(0, (h, p) => h ^ (p!=null? p.GetHashCode():0)):0);
        }
    }
}
