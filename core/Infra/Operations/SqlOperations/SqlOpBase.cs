/*
 * Base for the SQL operations: it holds server, credential and database settings as strings and
 * runs query text through parameter substitution before execution.
 */
using SelbeLix.Infra.Operations.Common;
using SelbeLix.Infra.Operations.Common.OperationContracts;

namespace SelbeLix.Infra.Operations.SqlOperations
{
    public abstract class SqlOpBase : AbstractOperation
    {
        public SqlOpBase(JsonParameters inputParameters) : base(inputParameters)
        {

        }

        public string SqlDbServer { get; set; }
        public string SqlDbUserName { get; set; }
        public string SqlDbPassword { get; set; }
        public string SqlDbName { get; set; }
        public string IsIntegratedSecurity { get; set; }

        /// <summary>
        /// Substitutes values from InputParameters into the text. Subclasses may override this to
        /// change how that is done.
        /// </summary>
        protected virtual string GetProcessedQuery(string query)
        {
            return ProcessTextForParameters(query, InputParameters);
        }

    }
}
