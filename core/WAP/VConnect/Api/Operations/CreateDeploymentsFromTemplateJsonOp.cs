/*
 * Turns a list of JSON strings into DeploymentData records, optionally unprotecting each string
 * first, and stores them through the repository. Every string is parsed before anything is
 * written. Each deployment is then added and saved, and its input parameters get a temporary
 * folder path built from its DeploymentId before a second save. Callers set DeploymentsJson and
 * IsEncrypted before calling Execute, which returns a name-to-id map on success and an error
 * result on any exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Common.Operations;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.Api.Operations
{
    public class CreateDeploymentsFromTemplateJsonOp : CommonOperationBase
    {
        /// <summary>
        /// Used as the passphrase for every entry when IsEncrypted is set.
        /// </summary>
        private const string ProtectionPassphrase = "<protection-passphrase>";

        /// <summary>
        /// Each entry holds one serialized DeploymentData; a null or empty list makes Execute
        /// return an error result.
        /// </summary>
        private List<string> _deploymentsJson;

        public List<string> DeploymentsJson
        {
            get { return _deploymentsJson; }
            set { _deploymentsJson = value; }
        }

        /// <summary>
        /// Applies to all entries alike; there is no per-entry flag.
        /// </summary>
        private bool _isEncrypted;

        public bool IsEncrypted
        {
            get { return _isEncrypted; }
            set { _isEncrypted = value; }
        }

        public CreateDeploymentsFromTemplateJsonOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
        {
        }

        public override OperationResult Execute()
        {
            try
            {
                // The outer catch turns this into a completed-with-error result rather than
                // letting it propagate.
                if(DeploymentsJson?.Count is null or 0)
                    throw new Exception("Deployments Json cannot be empty");
                
                var deployments = new List<DeploymentData>();
                // A malformed entry stops the whole run before any write, and only its message
                // survives the rewrap.
                try
                {
                    for (int i = 0; i < DeploymentsJson.Count; i++)
                    {
                        var jsonString = DeploymentsJson[i];
                        if (IsEncrypted)
                            jsonString = DataProtector.Unprotect(jsonString, ProtectionPassphrase);
                        deployments.Add(CustomJsonSerializer.DeserializeJson<DeploymentData>(jsonString));
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception($"Failed to parse the Json parameters: {ex.Message}");
                }
                
                var outputParams = new JsonParameters();
                var sb = new StringBuilder();
                using (var repository = RepositoryFactory.Create())
                {
                    var vcRepo = (IVConnectRepository)repository;
                    // deployments[ctr] was parsed from DeploymentsJson[ctr], so the indexes line
                    // up.
                    for (var ctr = 0; ctr < DeploymentsJson.Count; ctr++)
                    {
                        DeploymentData deployment = deployments[ctr];
                        vcRepo.AddDeployment(deployment);
                        // The first save comes before DeploymentId is read for the output map and
                        // the temporary path.
                        vcRepo.SaveChanges();
                        outputParams.Add(deployment.DeploymentName, deployment.DeploymentId);
                        sb.Append($" Deployment Name : {deployment.DeploymentName}\n");

                        // overriding the input parameter to contain the temporary path of the newly added deployment
                        var inParams = deployment.InputParameters;
                        // The value is a one-element JSON list holding the temp folder joined with
                        // the id, such as folder/42 for id 42.
                        inParams.AddOrUpdate(CleanupDeploymentTemporaryFilesOp.TemporaryPathParam,
                            new JsonObject(new List<string>
                                {Path.Combine(SelbeLix.Operations.Common.OperationHelper.DeploymentTempFolderPath(), deployment.DeploymentId.ToString())}).ToString());
                        deployment.InputParameters = inParams;
                        // A failure on a later deployment leaves the earlier ones already saved.
                        vcRepo.SaveChanges();
                    }
                }
                return OperationResult.GetSuccessWithResult($"Deployments successfully created for workflows\n{sb}", outputParams);
            }
            catch(Exception ex)
            {
                return OperationResult.GetCompletedWithError($"{nameof(CreateDeploymentsFromTemplateJsonOp)} failed with exception {ex.Message}", null, null);
            }
        }

        public override OperationResult GetAsyncResult(string asyncState)
        {
            throw new NotImplementedException();
        }
    }
}
