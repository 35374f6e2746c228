/*
 * Models the parameters of an operations template: a version, a name and an ordered list of
 * operations, each with a name, a label, a provider and a retry limit.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.OperationsTemplate
{
    public class Operation
    {
        public String Name
        {
            get;
            set;
        }
        public String Label
        {
            get;
            set;
        }
        public String Provider
        {
            get;
            set;
        }
        /// <summary>
        /// This is a plain int with no range check, so zero and negative values are kept as given.
        /// </summary>
        public int MaxRetryAttempts
        {
            get;
            set;
        }
    }


    public class OperationTemplateParams
    {
        public String Version
        {
            get;
            set;
        }
        public String Name
        {
            get;
            set;
        }
        /// <summary>
        /// No initializer is given, so the list stays null until it is assigned.
        /// </summary>
        public List<Operation> Operations
        {
            get;
            set;
        }
    }
}
