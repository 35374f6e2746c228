/*
 * Exports a SQL database to a .bacpac file using DacFx. Execute first works out the output path:
 * empty means {current dir}\{DeploymentId}\{OperationId}\{database}.bacpac, and a relative path
 * goes under the same folders. It then creates the folder, subscribes to DacFx messages and runs
 * the export. Any exception, including a bad path or a failed connection, becomes an error result
 * that carries the messages collected so far.
 */
using System.Text;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.SqlServer.Dac;
using System.Data.SqlClient;

namespace SelbeLix.WAP.VConnect.Platforms.WapWebsites.Operations
{
    public class SqlDbExportBacPacOp : VConnectOperation
    {
        public string SourceConnectionString { get; set; }
        public string SourceDatabaseName { get; set; }
        public string ExportToBacPacFilePath { get; set; }


        StringBuilder _messages = new StringBuilder();

        public SqlDbExportBacPacOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
        }

        /// <summary>
        /// The repository is cast to IVConnectOpsProviderRepositoryFactory, so an instance that
        /// does not implement that interface throws InvalidCastException during construction.
        /// </summary>
        public SqlDbExportBacPacOp(string scriptFileName, IVConnectRepositoryFactory repository, JsonParameters inputParameters)
            : base((IVConnectOpsProviderRepositoryFactory)repository, inputParameters)
        {
        }

        public override OperationResult Execute()
        {
            try
            {
                if (string.IsNullOrEmpty(this.ExportToBacPacFilePath))
                {
                    // Example: database 'Sales' with no path given yields {current
                    // dir}\{DeploymentId}\{OperationId}\Sales.bacpac.
                    this.ExportToBacPacFilePath = Path.Combine(Environment.CurrentDirectory, this.DeploymentId.ToString(), OperationId.ToString(), string.Format("{0}.bacpac", this.SourceDatabaseName));
                }
                else if (!Path.IsPathRooted(ExportToBacPacFilePath))
                {
                    this.ExportToBacPacFilePath = Path.Combine(Environment.CurrentDirectory, this.DeploymentId.ToString(), OperationId.ToString(), ExportToBacPacFilePath);
                }

                var folder = Path.GetDirectoryName(ExportToBacPacFilePath);
                if (!Directory.Exists(folder))
                {
                    // CreateDirectory also creates any missing parent folders, which the
                    // per-deployment and per-operation levels usually need.
                    Directory.CreateDirectory(folder);
                }

                DacServices dacServices = new DacServices(this.SourceConnectionString);
                // The handler is attached before the export so that progress and warning messages
                // reach _messages for both the success and error texts.
                dacServices.Message += DacServices_Message;

                // The cast gives the null a type, so the call binds to the overload that takes a
                // table list, and no list is passed.
                dacServices.ExportBacpac(ExportToBacPacFilePath, this.SourceDatabaseName, (IEnumerable<Tuple<string, string>>)null);

                // For example, database 'Sales' gives the key 'Sales-BacpacPath'.
                var path = $"{this.SourceDatabaseName}-BacpacPath";
                JsonParameters result = new JsonParameters();
                result.Add(path, this.ExportToBacPacFilePath);

                return OperationResult.GetSuccessWithResult(string.Format("Database Exported Successfully to '{0}'. Messages: '{1}'", ExportToBacPacFilePath, this._messages.ToString()), result);
            }
            catch (Exception ex)
            {
                return OperationResult.GetCompletedWithError(string.Format("Error uploading site. Ex: '{0}'. Web Deploy Messages: {1}", ex, _messages), null, null);
            }
        }

        private void DacServices_Message(object sender, DacMessageEventArgs e)
        {
            _messages.AppendLine(string.Format("{0}", e.Message));
        }

        public override OperationResult GetAsyncResult(string asyncState)
        {
            throw new NotImplementedException();
        }

    }
}
