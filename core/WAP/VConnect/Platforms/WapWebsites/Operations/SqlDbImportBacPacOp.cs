/*
 * Imports a SQL bacpac file into a target database through DacServices. The target connection
 * string and bacpac path can be set directly. When they are missing, they are looked up in the
 * input parameters under keys built from the database names. DacServices messages are collected
 * and added to the result text. The bacpac path is checked before any connection is made, and
 * exceptions from the import become an error result instead of propagating.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using SelbeLix.Operations.Common;
using SelbeLix.Util;
using SelbeLix.WAP.Jobs.Extensions;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.WapWebsites;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Extensions;
using Microsoft.SqlServer.Dac;

namespace SelbeLix.WAP.VConnect.Platforms.WapWebsites.Operations
{
	public class SqlDbImportBacPacOp : VConnectOperation
	{
		public string TargetConnectionString { get; set; }
		public string TargetDatabaseName { get; set; }
		public string SourceDatabaseName { get; set; }
		public string SourceBacPacFilePath { get; set; }

		/// <summary>
		/// Holds DacServices messages. It is never cleared, so reusing one instance carries earlier
		/// messages forward.
		/// </summary>
		StringBuilder _messages = new StringBuilder();

		public SqlDbImportBacPacOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
		{
		}

		public SqlDbImportBacPacOp(string scriptFileName, IVConnectRepositoryFactory repository, JsonParameters inputParameters) : base((IVConnectOpsProviderRepositoryFactory)repository, inputParameters)
		{
		}

		public override OperationResult Execute()
		{
			try
			{
				// Explicitly set properties take priority. The fallback key for a target named
				// "Shop" is "Shop-ConnectionString".
				if (string.IsNullOrEmpty(TargetConnectionString))
				{
					string key = string.Format("{0}-ConnectionString", TargetDatabaseName);
					string value;
					if (InputParameters.TryGetValue(key, out value))
					{
						TargetConnectionString = value;
					}
				}

				if (string.IsNullOrEmpty(SourceBacPacFilePath))
				{
					string value;
					// For a source named "Shop", the key is "Shop-BacpacPath".
					string key = string.Format("{0}-BacpacPath", SourceDatabaseName);
					if (InputParameters.TryGetValue(key, out value))
					{
						SourceBacPacFilePath = value;
					}
				}

				// Both a missing key and a path that is not on disk end here, before DacServices
				// is created.
				if (string.IsNullOrEmpty(SourceBacPacFilePath) || !File.Exists(SourceBacPacFilePath))
				{
					return OperationResult.GetCompletedWithError(string.Format("BacpPac Path is empty or does not exist: '{0}'", SourceBacPacFilePath));
				}

				var svc = new DacServices(TargetConnectionString);
				// The handler is attached before the import so that progress messages from it are
				// captured.
				svc.Message += DacServices_Message;

				var bacpac = BacPackage.Load(SourceBacPacFilePath);
				svc.ImportBacpac(bacpac, TargetDatabaseName);

				return OperationResult.GetSuccess(string.Format("Database Imported Successfully to '{0}'. Messages: '{1}'", SourceBacPacFilePath, _messages));
			}
			catch (Exception ex)
			{
				return OperationResult.GetCompletedWithError(string.Format("Error uploading site. Ex: '{0}'. Web Deploy Messages: {1}", ex, _messages));
			}
		}

		private void DacServices_Message(object sender, DacMessageEventArgs e)
		{
			_messages.AppendLine(string.Format("{0}", e.Message));
		}

	}
	
}
