/*
 * Maps an operation name to a new operation instance for website and SQL bacpac work. Every
 * instance is built with the same repository factory that was given to the provider constructor,
 * and each Create call returns a fresh object.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Platforms.WapWebsites.Operations;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.Platforms.WapWebsites
{
    public class WapWebsitesOperationsProvider : IOperationsProvider
    {
        IVConnectOpsProviderRepositoryFactory dbFactory;
        public WapWebsitesOperationsProvider(IVConnectOpsProviderRepositoryFactory factory)
        {
            this.dbFactory = factory;
        }

        Dictionary<string, Type> _opTypeCache = new Dictionary<string, Type>();

        /// <summary>
        /// The match is an exact, case-sensitive string comparison against the listed names. Any
        /// other name, including null, falls to the default case and throws.
        /// </summary>
        public IOperation Create(string operationName, JsonParameters inputParameters)
        {
            switch (operationName)
            {
                case "DiscoverWapWebsitesOp":
                    return new DiscoverWapWebsitesOp(dbFactory, inputParameters);

                case "DownloadWapWebsiteOp":
                    return new DownloadWapWebsiteOp(dbFactory, inputParameters);

                case "UploadToWebsiteOp":
                    return new UploadToWebsiteOp(dbFactory, inputParameters);


                case "SqlDbExportBacPacOp":
                    return new SqlDbExportBacPacOp(dbFactory, inputParameters);


                case "SqlDbImportBacPacOp":
                    return new SqlDbImportBacPacOp(dbFactory, inputParameters);


                default:
                    throw new Exception(string.Format("WapWebsitesOperationsProvider: Operation: {0} implementation type not found.", operationName));
            }
        }
    }
}
