namespace SelbeLix.WAP.VConnect.Workflows.Activities
{
    using System;
    using System.Linq;
    using System.Activities;
    using System.Activities.Statements;
    using System.Activities.Validation;
    using System.Activities.XamlIntegration;
    using System.ComponentModel;
    using SelbeLix.WAP.VConnect.DataContracts;
    using System.Collections.Generic;
    using Trisul.Workflows.Contracts.Models.RequestForm;
    
    public partial class TwoTierDeploymentRequest : System.Activities.Activity, System.ComponentModel.ISupportInitialize, System.Activities.XamlIntegration.ICompiledExpressionRoot
    {
        /// <summary>
        /// Registers a compiled expression in the cache.  Do not call this method from your own code.
        /// </summary>
        /// <param name="expressionText">The original expression text.</param>
        /// <param name="isReference">If the expression is a reference to a Location or not.</param>
        /// <param name="locations">referenced locations</param>
        /// <param name="expressionId">The internal ID of the compiled expression.</param>
        /// <returns>True if the expression could be found in the cache.</returns>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Activities", "4.0.0.0")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        [BrowsableAttribute(false)]
        public bool CanExecuteExpression(string expressionText, bool isReference, System.Collections.Generic.IList<System.Activities.LocationReference> locations, out int expressionId)
        {
            if ((isReference == false) 
                        && (expressionText == "new List<string>(new [] { \"Approve\", \"Reject\" })") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 0;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "new List<string>(new[] { \"Approve\", \"Reject\"})") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 1;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "RequestFormDetail.SubmittedByUser") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 2;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "new Dictionary<string, string>()") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 3;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "RequestFormDetail") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 4;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "RequestFormDetail.Fields.Single(r=>r.Name.Equals(\"DeploymentRequestId\", StringComparison.InvariantCultureIgnoreCase)).ReadAsNumber()") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 5;
                return true;
            }
            if ((isReference == true) 
                        && (expressionText == "DeploymentRequestId") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2.Validate(locations, true, 0))
            {
                expressionId = 6;
                return true;
            }
            if ((isReference == true) 
                        && (expressionText == "Tier1ApprovalTier") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2.Validate(locations, true, 0))
            {
                expressionId = 7;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "RequestFormDetail") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 8;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "Tier1ApprovalTier") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 9;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "new[] { ParticipantRoles.Approver}") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 10;
                return true;
            }
            if ((isReference == true) 
                        && (expressionText == "TierApprovalResult") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2.Validate(locations, true, 0))
            {
                expressionId = 11;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "RequestFormDetail") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 12;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "PossibleTier1ApprovalOutcomes") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 13;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "TierApprovalResult") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 14;
                return true;
            }
            if ((isReference == true) 
                        && (expressionText == "TierApprovalOutcome") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2.Validate(locations, true, 0))
            {
                expressionId = 15;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "RequestFormDetail") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 16;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "TierApprovalOutcome.ToUpper()") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 17;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "$\"Invalid Response \'{TierApprovalOutcome}\'\"") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 18;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "RequestFormDetail.Id") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 19;
                return true;
            }
            if ((isReference == true) 
                        && (expressionText == "Tier2ApprovalTier") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2.Validate(locations, true, 0))
            {
                expressionId = 20;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "RequestFormDetail") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 21;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "Tier2ApprovalTier != null") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 22;
                return true;
            }
            if ((isReference == true) 
                        && (expressionText == "IsApproved") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2.Validate(locations, true, 0))
            {
                expressionId = 23;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "IsApproved") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 24;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "RequestFormDetail.Id") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 25;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "Operations.Common.DeploymentRequestStatus.Denied") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 26;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "DeploymentRequestId") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 27;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "\"Deployment Request Approval Rejected. Approval Tier: \" + Tier2ApprovalTier ?? Tier1ApprovalTier") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 28;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "Operations.Common.DeploymentRequestStatus.Denied") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 29;
                return true;
            }
            if ((isReference == true) 
                        && (expressionText == "DeploymentRequestTokens") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2.Validate(locations, true, 0))
            {
                expressionId = 30;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "DeploymentRequestId") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 31;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "DeploymentRequestTokens") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 32;
                return true;
            }
            if ((isReference == true) 
                        && (expressionText == "DeploymentRequestTokens") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2.Validate(locations, true, 0))
            {
                expressionId = 33;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "RequestFormDetail") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 34;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "DeploymentRequestTokens") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 35;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "RequestedUserInfo.EmailId ?? RequestedUserInfo.UserId") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 36;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "RequestedUserInfo.ManagerUserId") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 37;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "IsIgnoreEmailSendErrors") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 38;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "RequestFormDetail.Id") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 39;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "Operations.Common.DeploymentRequestStatus.Approved") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 40;
                return true;
            }
            if ((isReference == true) 
                        && (expressionText == "DeploymentRequestTokens") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2.Validate(locations, true, 0))
            {
                expressionId = 41;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "DeploymentRequestId") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 42;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "DeploymentRequestTokens") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 43;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "new [] { ParticipantRoles.Contributor, ParticipantRoles.Inform}") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 44;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "IsIgnoreEmailSendErrors") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 45;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "new [] { Tier1ApprovalTier, Tier2ApprovalTier}") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 46;
                return true;
            }
            if ((isReference == true) 
                        && (expressionText == "ActiveDeploymentsCount") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2.Validate(locations, true, 0))
            {
                expressionId = 47;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "DeploymentRequestId") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 48;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "ActiveDeploymentsCount == 0") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 49;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "TimeSpan.FromSeconds(30)") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 50;
                return true;
            }
            if ((isReference == true) 
                        && (expressionText == "DeploymentInfo") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2.Validate(locations, true, 0))
            {
                expressionId = 51;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "DeploymentRequestId") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 52;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "DeploymentRequestTokens") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 53;
                return true;
            }
            if ((isReference == true) 
                        && (expressionText == "DeploymentRequestTokens") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2.Validate(locations, true, 0))
            {
                expressionId = 54;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "RequestFormDetail") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 55;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "DeploymentInfo") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 56;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "DeploymentRequestTokens") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 57;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "RequestedUserInfo.EmailId ?? RequestedUserInfo.UserId") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 58;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "RequestedUserInfo.ManagerUserId") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 59;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "IsIgnoreEmailSendErrors") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 60;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "DeploymentInfo.Status == SelbeLix.Operations.Common.DeploymentStatus.Completed.ToString() ||\n" +
"DeploymentInfo.Status == SelbeLix.Operations.Common.DeploymentStatus.Error.ToString() ||\n" +
"DeploymentInfo.Status == SelbeLix.Operations.Common.DeploymentStatus.CanceledByTimeout.ToString() ||\n" +
"DeploymentInfo.Status == SelbeLix.Operations.Common.DeploymentStatus.CanceledByUser.ToString()") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 61;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "TimeSpan.FromSeconds(30)") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 62;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "DeploymentInfo.DeploymentId") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 63;
                return true;
            }
            if ((isReference == true) 
                        && (expressionText == "DeploymentInfo") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2.Validate(locations, true, 0))
            {
                expressionId = 64;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "DeploymentInfo.Status") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 65;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "RequestFormDetail.Id") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 66;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "DeploymentRequestTokens") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 67;
                return true;
            }
            if ((isReference == true) 
                        && (expressionText == "DeploymentRequestTokens") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2.Validate(locations, true, 0))
            {
                expressionId = 68;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "RequestFormDetail") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 69;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "DeploymentInfo") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 70;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "DeploymentRequestTokens") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 71;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "RequestedUserInfo.EmailId ?? RequestedUserInfo.UserId") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 72;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "RequestedUserInfo.ManagerUserId") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 73;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "IsIgnoreEmailSendErrors") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 74;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "Tier2ApprovalTier") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 75;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "new[] { ParticipantRoles.Approver }") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 76;
                return true;
            }
            if ((isReference == true) 
                        && (expressionText == "TierApprovalResult") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2.Validate(locations, true, 0))
            {
                expressionId = 77;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "RequestFormDetail") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 78;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "PossibleTier2ApprovalOutcomes") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 79;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "TierApprovalResult") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 80;
                return true;
            }
            if ((isReference == true) 
                        && (expressionText == "TierApprovalOutcome") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2.Validate(locations, true, 0))
            {
                expressionId = 81;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "RequestFormDetail") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 82;
                return true;
            }
            if ((isReference == false) 
                        && (expressionText == "TierApprovalOutcome.ToUpper()") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly.Validate(locations, true, 0))
            {
                expressionId = 83;
                return true;
            }
            if ((isReference == true) 
                        && (expressionText == "IsApproved") 
                        && TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2.Validate(locations, true, 0))
            {
                expressionId = 84;
                return true;
            }
            expressionId = -1;
            return false;
        }
        
        /// <summary>
        /// Gets the locations referenced by an expression, given the id of the expression.  Do not call this method from your own code.
        /// </summary>
        /// <param name="expressionId">The id of the compiled expression.</param>
        /// <returns>The list of locations referenced by the expression</returns>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Activities", "4.0.0.0")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        [BrowsableAttribute(false)]
        public System.Collections.Generic.IList<string> GetRequiredLocations(int expressionId)
        {
            return null;
        }
    }
}
