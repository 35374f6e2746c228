namespace SelbeLix.WAP.VConnect.Workflows.Activities.VConnectApi
{
    using System.Activities;
    using System.Collections.Generic;
    using System.Linq;

    using SelbeLix.Operations.Common;
    using SelbeLix.WAP.VConnect.ApiClient;
    using SelbeLix.WAP.VConnect.Workflows.Activities.Providers;

    using Trisul.Workflows.Contracts.Models.RequestForm;
    using Trisul.Workflows.Contracts.Utils;

    using UpdateDeploymentRequestStatusOutput = System.Collections.Generic.Dictionary<string, string>;

    /// <summary>
    /// This activity attempts to update the deployment request status. Additionally, it also retrieves deployment request related tokens.
    /// </summary>
    public sealed class UpdateDeploymentRequestStatusActivity : CodeActivity<UpdateDeploymentRequestStatusOutput>
    {
        /// <summary>
        /// Gets or sets the ID of the deployment request for which the status is updated.
        /// </summary>
        [RequiredArgument]
        public InArgument<long> DeploymentRequestId { get; set; }

        /// <summary>
        /// Gets or sets the DeploymentRequestStatus with which to update the status of the deployment request.
        /// </summary>
        [RequiredArgument]
        public InArgument<DeploymentRequestStatus> Status { get; set; }

        /// <summary>
        /// Gets or sets the optional message to include in the status update.
        /// </summary>
        public InArgument<string> Message { get; set; }


        /// <summary>
        /// Gets or sets the name of the connection that the Workflow Service uses from the connection list stored in the SelbeLix API Connections file of the Workflow Service instance.
        /// </summary>
        public InArgument<string> VConnectApiConnectionName { get; set; }


        /// <summary>
        /// When implemented in a derived class, performs the execution of the activity.
        /// </summary>
        /// <param name="context">The execution context under which the activity executes.</param>
        /// <returns>The UpdateDeploymentRequestStatusOutput, mapping token names to values.</returns>
        protected override UpdateDeploymentRequestStatusOutput Execute(CodeActivityContext context)
        {
            var deploymentRequestId = context.GetValue(this.DeploymentRequestId);

            var output = new UpdateDeploymentRequestStatusOutput();

            var status = context.GetValue(this.Status);
            // Message is optional: reading it only when an expression is bound leaves message null
            // rather than relying on a default.
            var message = this.Message.Expression != null ? this.Message.Get(context) : null;

            var client = VConnectClientProvider.GetVConnectClientProvider(context, this.VConnectApiConnectionName).GetAdminClient();
            // Approved and Denied go to their own endpoints and ignore Message; only other
            // statuses send it.
            if (status == DeploymentRequestStatus.Approved)
            {
                client.ApproveDeploymentRequestAsync(deploymentRequestId).Wait();
            }
            else if (status == DeploymentRequestStatus.Denied)
            {
                client.DenyDeploymentRequestAsync(deploymentRequestId).Wait();
            }
            else
            {
	            client.UpdateDeploymentRequestAsync(deploymentRequestId, status, message).Wait();
			}

            // Tokens are gathered after the status change, so they reflect the request as updated.
            var deploymentRequest = client.GetRequestFormForDeploymentRequestId(deploymentRequestId).Result;

            // A null request form skips all form and field tokens; prompt tokens are still
            // collected.
            if (deploymentRequest != null)
            {
                var tokens1 = Trisul.Workflows.Contracts.Utils.DataMapper.Tokenize(deploymentRequest, "RequestFormDetails.");
                foreach (var token in tokens1)
                {
                    AddOrUpdate(token, output);
                }

                var prefix = $"RequestFormDetails.{nameof(deploymentRequest.SubmittedByUser)}.";
                // User tokens are written after the form tokens, so on a key clash the user value
                // overwrites.
                var tokens2 = Trisul.Workflows.Contracts.Utils.DataMapper.Tokenize(deploymentRequest.SubmittedByUser, prefix);
                foreach (var token in tokens2)
                {
                    AddOrUpdate(token, output);
                }

                var prefix2 = $"RequestFormDetails.{nameof(deploymentRequest.Fields)}.";
                var tokenDictionary = new Dictionary<string, string>();

                // Duplicate field names keep the last field's data, e.g. two fields named Size
                // give one key holding the second value.
                foreach (var field in deploymentRequest.Fields)
                {
                    var key = prefix2 + field.Name;
                    if (tokenDictionary.ContainsKey(key))
                    {
                        tokenDictionary[key] = field.Data;
                    }
                    else
                    {
                        tokenDictionary.Add(key, field.Data);
                    }
                }

                foreach (var token in tokenDictionary)
                {
                    AddOrUpdate(token, output);
                }
            }

            var prompts = client.GetDeploymentRequestPromptsAsync(deploymentRequestId).Result;

            foreach (var promptInfo in prompts)
            {
                // Only answered prompts with both a response and a responder contribute tokens.
                if (promptInfo.StateString == global::Trisul.Workflows.Contracts.Models.RequestManagement.PromptState.Responded.ToString() && promptInfo.Response != null && promptInfo.RespondedUserId != null)
                {
                    // All prompts share the same prefix, so when several are answered, later
                    // prompts overwrite earlier ones with equal keys.
                    var prefix = "Prompt.";
                    var tokens3 = Trisul.Workflows.Contracts.Utils.DataMapper.Tokenize(promptInfo, prefix);
                    foreach (var token in tokens3)
                    {
                        AddOrUpdate(token, output);
                    }
                }
            }

            this.Result.Set(context, output);
            return output;
        }

        /// <summary>
        /// Wraps each key in square brackets, e.g. Prompt.Response becomes [Prompt.Response]; a
        /// repeated key replaces the earlier value instead of throwing.
        /// </summary>
        private static void AddOrUpdate(KeyValuePair<string, string> rfToken, IDictionary<string, string> existingTokens)
        {
            var key = string.Format("[{0}]", rfToken.Key);
            if (!existingTokens.ContainsKey(key))
            {
                existingTokens.Add(key, rfToken.Value);
            }
            else
            {
                existingTokens[key] = rfToken.Value;
            }
        }
    }
}
