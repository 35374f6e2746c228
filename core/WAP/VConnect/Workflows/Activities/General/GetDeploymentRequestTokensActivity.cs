/*
 * Builds a dictionary of placeholder tokens from a submitted request form, its submitting user and
 * the deployment info, merging them into any tokens passed in. Each object is flattened by
 * DataMapper.Tokenize under a key prefix, and every resulting key is wrapped in square brackets
 * before it is stored. Sources are applied in a fixed order: form, then user, then deployment. A
 * later source therefore overwrites an earlier one that produces the same bracketed key.
 */
using System.Activities;
using System.Collections.Generic;
using SelbeLix.WAP.VConnect.DataContracts;
using Trisul.Workflows.Contracts.Models.RequestForm;
using Trisul.Workflows.Contracts.Models.RequestManagement;
using Trisul.Workflows.Contracts.Utils;

namespace SelbeLix.WAP.VConnect.Workflows.Activities.General
{
    public sealed class GetDeploymentRequestTokensActivity : CodeActivity<Dictionary<string, string>>
    {
        public InArgument<SubmittedRequestFormDetails> RequestFormDetails { get; set; }

        public InArgument<DeploymentInfoOut> DeploymentInfo { get; set; }

        /// <summary>
        /// Existing tokens if any
        /// </summary>
        public InArgument<Dictionary<string, string>> Tokens { get; set; }

        protected override Dictionary<string, string> Execute(CodeActivityContext context)
        {
            // A supplied dictionary is modified in place and returned, so a caller that still
            // holds it also sees the added tokens.
            var tokens = Tokens.Get(context) ?? new Dictionary<string, string>();

            var requestFormDetails = RequestFormDetails.Get(context);

            if (requestFormDetails != null)
            {
                foreach (var kVP in DataMapper.Tokenize(requestFormDetails, "RequestFormDetails."))
                {
                    AddOrUpdate(kVP, tokens);
                }

                var subUserPrefix = "RequestFormDetails.SubmittedByUser.";

                // The submitting user is tokenized separately under its own prefix; its keys end
                // up as "[RequestFormDetails.SubmittedByUser.…]".
                foreach (var kVP in DataMapper.Tokenize(requestFormDetails.SubmittedByUser, subUserPrefix))
                {
                    AddOrUpdate(kVP, tokens);
                }
            }



            var deploymentInfo = DeploymentInfo.Get(context);
            if (deploymentInfo != null)
            {
                foreach(var kVP in DataMapper.Tokenize(deploymentInfo, "Deployment."))
                {
                    AddOrUpdate(kVP, tokens);
                }                
            }

            Result.Set(context, tokens);
            return tokens;
        }

        /// <summary>
        /// Adds or overwrites, so a token already present from the Tokens argument or an earlier
        /// source ends up with the latest value.
        /// </summary>
        private static void AddOrUpdate(KeyValuePair<string, string> rfToken, Dictionary<string, string> existingTokens)
        {
            // A key "Deployment.X" is stored as "[Deployment.X]"; lookups against the result must
            // use the bracketed form.
            var tokenName = $"[{rfToken.Key}]";

            if (!existingTokens.ContainsKey(tokenName))
            {
                existingTokens.Add(tokenName, rfToken.Value);
                return;
            }

            existingTokens[tokenName] = rfToken.Value;
        }
    }
}
