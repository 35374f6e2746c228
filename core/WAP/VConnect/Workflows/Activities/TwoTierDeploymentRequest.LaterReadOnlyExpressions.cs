/*
 * Holds the read-only expression bodies for one variable scope of the two-tier deployment request
 * activity, each in three forms: a method that builds an expression tree, a direct getter, and a
 * getter that first refreshes value-type variables. The direct getters read members of the data
 * context. GetValueTypeValues fills the bool, long and int members from the environment by fixed
 * index, then lets the base context do the same for its own scope. Validate checks that those
 * indexes hold variables of the expected name and type, then hands the same offset to the parent
 * scope's check, so indexes here and in Validate must change together. The expressions cover
 * request form details, the deployment record and its terminal-status check, requester and manager
 * identity, and tier approval outcomes.
 */
namespace SelbeLix.WAP.VConnect.Workflows.Activities
{
    using System;
    using System.Activities;
    using System.Activities.Expressions;
    using System.Activities.Statements;
    using System.Activities.XamlIntegration;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Runtime.Versioning;
    using System.Windows.Markup;
    public partial class TwoTierDeploymentRequest : System.Activities.Activity, ISupportInitialize, ICompiledExpressionRoot
    {
        private partial class TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly : TwoTierDeploymentRequest_TypedDataContext1_ForReadOnly
        {
            /// <summary>
            /// Builds the expression tree for a read of RequestFormDetail; the Get method below
            /// returns the same value directly, so the two bodies must stay in step or tree and
            /// compiled evaluation will disagree.
            /// </summary>
            internal global::System.Linq.Expressions.Expression __Expr55GetTree()
            {
                // The lambda reads RequestFormDetail as a member of this context; the tree goes
                // through RewriteExpressionTree before it is returned, and every GetTree method
                // below follows the same two steps.
                global::System.Linq.Expressions.Expression<global::System.Func<global::Trisul.Workflows.Contracts.Models.RequestForm.SubmittedRequestFormDetails>> staticResult = 
                () => RequestFormDetail
;
                return RewriteExpressionTree(((global::System.Linq.Expressions.Expression)staticResult));
            }

            /// <summary>
            /// Returns the member's current value with no refresh; RequestFormDetail is not among
            /// the fields this scope's GetValueTypeValues copies.
            /// </summary>
            [DebuggerHidden()]
            public global::Trisul.Workflows.Contracts.Models.RequestForm.SubmittedRequestFormDetails __Expr55Get()
            {
                return RequestFormDetail;
            }

            /// <summary>
            /// Value-type variables are copied into fields by GetValueTypeValues, so this refresh
            /// must run before the getter or it would read stale copies.
            /// </summary>
            public global::Trisul.Workflows.Contracts.Models.RequestForm.SubmittedRequestFormDetails ValueType___Expr55Get()
            {
                // The refresh also runs the base context's copy, so every call re-reads slots 5,
                // 10, 13 and 15 here plus the parent scope's values, even though this expression
                // reads none of them.
                GetValueTypeValues();
                return __Expr55Get();
            }

            /// <summary>
            /// Same whole DeploymentInfo read as __Expr70GetTree; each expression id has its own
            /// pair of bodies, so changing one leaves the other as it was.
            /// </summary>
            internal global::System.Linq.Expressions.Expression __Expr56GetTree()
            {
                global::System.Linq.Expressions.Expression<global::System.Func<global::SelbeLix.WAP.VConnect.DataContracts.DeploymentInfoOut>> staticResult = 
                () => DeploymentInfo
;
                return RewriteExpressionTree(((global::System.Linq.Expressions.Expression)staticResult));
            }

            /// <summary>
            /// Passes DeploymentInfo through without touching its members, whereas __Expr61Get,
            /// __Expr63Get and __Expr65Get dereference it.
            /// </summary>
            [DebuggerHidden()]
            public global::SelbeLix.WAP.VConnect.DataContracts.DeploymentInfoOut __Expr56Get()
            {
                return DeploymentInfo;
            }

            /// <summary>
            /// DeploymentInfo (slot 11) is not refreshed by GetValueTypeValues; only slots 5, 10,
            /// 13 and 15 are.
            /// </summary>
            public global::SelbeLix.WAP.VConnect.DataContracts.DeploymentInfoOut ValueType___Expr56Get()
            {
                GetValueTypeValues();
                return __Expr56Get();
            }

            /// <summary>
            /// Exposes the tokens typed as IDictionary&lt;string, string&gt;, while Validate
            /// requires slot 12 to be declared exactly as Dictionary&lt;string, string&gt;; a
            /// Dictionary value satisfies both.
            /// </summary>
            internal global::System.Linq.Expressions.Expression __Expr57GetTree()
            {
                global::System.Linq.Expressions.Expression<global::System.Func<global::System.Collections.Generic.IDictionary<string, string>>> staticResult = 
                () => DeploymentRequestTokens
;
                return RewriteExpressionTree(((global::System.Linq.Expressions.Expression)staticResult));
            }

            /// <summary>
            /// Hands back the member's own reference, so entries changed through the returned
            /// dictionary are changes to the object DeploymentRequestTokens refers to.
            /// </summary>
            [DebuggerHidden()]
            public global::System.Collections.Generic.IDictionary<string, string> __Expr57Get()
            {
                return DeploymentRequestTokens;
            }

            public global::System.Collections.Generic.IDictionary<string, string> ValueType___Expr57Get()
            {
                GetValueTypeValues();
                return __Expr57Get();
            }

            internal global::System.Linq.Expressions.Expression __Expr58GetTree()
            {
                // Falls back to UserId only when EmailId is null; an empty EmailId is still
                // returned as is.
                global::System.Linq.Expressions.Expression<global::System.Func<global::System.String>> staticResult = 
                () => RequestedUserInfo.EmailId
 ?? RequestedUserInfo.UserId
;
                // For example, EmailId "e1" and UserId "u1" give "e1", EmailId null gives "u1",
                // and both null give null.
                return RewriteExpressionTree(((global::System.Linq.Expressions.Expression)staticResult));
            }

            [DebuggerHidden()]
            public global::System.String __Expr58Get()
            {
                // Throws if RequestedUserInfo itself is null, since only EmailId is null-checked.
                return (RequestedUserInfo.EmailId ?? RequestedUserInfo.UserId);
            }

            /// <summary>
            /// RequestedUserInfo is not one of the copied value-type fields, so the refresh has no
            /// bearing on which identifier is returned.
            /// </summary>
            public global::System.String ValueType___Expr58Get()
            {
                GetValueTypeValues();
                return __Expr58Get();
            }

            internal global::System.Linq.Expressions.Expression __Expr59GetTree()
            {
                // Returns ManagerUserId as stored, with no fallback: a null manager id comes back
                // as null, and a null RequestedUserInfo throws.
                global::System.Linq.Expressions.Expression<global::System.Func<global::System.String>> staticResult = 
                () => RequestedUserInfo.ManagerUserId
;
                return RewriteExpressionTree(((global::System.Linq.Expressions.Expression)staticResult));
            }

            [DebuggerHidden()]
            public global::System.String __Expr59Get()
            {
                return RequestedUserInfo.ManagerUserId;
            }

            public global::System.String ValueType___Expr59Get()
            {
                GetValueTypeValues();
                return __Expr59Get();
            }

            /// <summary>
            /// Reads the bool copy that GetValueTypeValues takes from slot 13; only the ValueType_
            /// variant makes sure that copy is current.
            /// </summary>
            internal global::System.Linq.Expressions.Expression __Expr60GetTree()
            {
                global::System.Linq.Expressions.Expression<global::System.Func<global::System.Boolean>> staticResult = 
                () => IsIgnoreEmailSendErrors
;
                return RewriteExpressionTree(((global::System.Linq.Expressions.Expression)staticResult));
            }

            [DebuggerHidden()]
            public global::System.Boolean __Expr60Get()
            {
                return IsIgnoreEmailSendErrors;
            }

            /// <summary>
            /// For example, if slot 13 now holds true but the field still holds false from an
            /// earlier refresh, __Expr60Get returns false and this method returns true.
            /// </summary>
            public global::System.Boolean ValueType___Expr60Get()
            {
                GetValueTypeValues();
                return __Expr60Get();
            }

            internal global::System.Linq.Expressions.Expression __Expr61GetTree()
            {
                // True only for the four terminal statuses Error, RolledBack, Failed and
                // Succeeded; any other status, including null, counts as still running, so a
                // status added later keeps the polling loop going until it is listed here.
                global::System.Linq.Expressions.Expression<global::System.Func<global::System.Boolean>> staticResult = 
                () => DeploymentInfo.Status == (global::SelbeLix.Operations.Common.DeploymentStatus.Error).ToString() || DeploymentInfo.Status == (global::SelbeLix.Operations.Common.DeploymentStatus.RolledBack).ToString() || DeploymentInfo.Status == (global::SelbeLix.Operations.Common.DeploymentStatus.Failed).ToString() || DeploymentInfo.Status == (global::SelbeLix.Operations.Common.DeploymentStatus.Succeeded).ToString()
;
                // A null DeploymentInfo makes the first comparison throw instead of yielding
                // false.
                return RewriteExpressionTree(((global::System.Linq.Expressions.Expression)staticResult));
            }

            /// <summary>
            /// The getter groups the first three comparisons in parentheses while the tree chains
            /// all four flat; || is associative and short-circuits left to right in both, so the
            /// two forms give the same result.
            /// </summary>
            [DebuggerHidden()]
            public global::System.Boolean __Expr61Get()
            {
                // Compares against enum names via ToString, so the comparison is case-sensitive
                // and must match the exact text the service returns in Status.
                return (((DeploymentInfo.Status == (SelbeLix.Operations.Common.DeploymentStatus.Error).ToString()) || (DeploymentInfo.Status == (SelbeLix.Operations.Common.DeploymentStatus.RolledBack).ToString()) || (DeploymentInfo.Status == (SelbeLix.Operations.Common.DeploymentStatus.Failed).ToString())) || (DeploymentInfo.Status == (SelbeLix.Operations.Common.DeploymentStatus.Succeeded).ToString()));
            }

            /// <summary>
            /// Example: Status "Failed" matches at the third comparison and the fourth is skipped,
            /// giving true; "failed" matches none of the four and gives false.
            /// </summary>
            public global::System.Boolean ValueType___Expr61Get()
            {
                GetValueTypeValues();
                return __Expr61Get();
            }

            internal global::System.Linq.Expressions.Expression __Expr62GetTree()
            {
                // Fixed thirty-second interval; changing it here also requires the matching Get
                // body to change.
                global::System.Linq.Expressions.Expression<global::System.Func<global::System.TimeSpan>> staticResult = 
                () => global::System.TimeSpan.FromSeconds(30)
;
                return RewriteExpressionTree(((global::System.Linq.Expressions.Expression)staticResult));
            }

            /// <summary>
            /// Builds a new TimeSpan on each call; nothing in the context feeds it, so both this
            /// getter and its ValueType variant always return thirty seconds.
            /// </summary>
            [DebuggerHidden()]
            public global::System.TimeSpan __Expr62Get()
            {
                return global::System.TimeSpan.FromSeconds(30);
            }

            /// <summary>
            /// The refresh here cannot change the result, which is a constant.
            /// </summary>
            public global::System.TimeSpan ValueType___Expr62Get()
            {
                GetValueTypeValues();
                return __Expr62Get();
            }

            /// <summary>
            /// Reads DeploymentId as an Int64 straight off DeploymentInfo; a null DeploymentInfo
            /// throws rather than yielding a default id.
            /// </summary>
            internal global::System.Linq.Expressions.Expression __Expr63GetTree()
            {
                global::System.Linq.Expressions.Expression<global::System.Func<global::System.Int64>> staticResult = 
                () => DeploymentInfo.DeploymentId
;
                return RewriteExpressionTree(((global::System.Linq.Expressions.Expression)staticResult));
            }

            [DebuggerHidden()]
            public global::System.Int64 __Expr63Get()
            {
                return DeploymentInfo.DeploymentId;
            }

            /// <summary>
            /// DeploymentId sits on DeploymentInfo, which is not copied; the long that
            /// GetValueTypeValues copies is DeploymentRequestId from slot 10, a separate variable.
            /// </summary>
            public global::System.Int64 ValueType___Expr63Get()
            {
                GetValueTypeValues();
                return __Expr63Get();
            }

            /// <summary>
            /// Returns Status as stored, the same text that __Expr61 compares against the four
            /// terminal names.
            /// </summary>
            internal global::System.Linq.Expressions.Expression __Expr65GetTree()
            {
                global::System.Linq.Expressions.Expression<global::System.Func<global::System.String>> staticResult = 
                () => DeploymentInfo.Status
;
                return RewriteExpressionTree(((global::System.Linq.Expressions.Expression)staticResult));
            }

            [DebuggerHidden()]
            public global::System.String __Expr65Get()
            {
                return DeploymentInfo.Status;
            }

            public global::System.String ValueType___Expr65Get()
            {
                GetValueTypeValues();
                return __Expr65Get();
            }

            /// <summary>
            /// Reads Id as an Int64 from the same RequestFormDetail that the __Expr55, __Expr69,
            /// __Expr78 and __Expr82 reads return whole; a null RequestFormDetail throws here but
            /// not in those.
            /// </summary>
            internal global::System.Linq.Expressions.Expression __Expr66GetTree()
            {
                global::System.Linq.Expressions.Expression<global::System.Func<global::System.Int64>> staticResult = 
                () => RequestFormDetail.Id
;
                return RewriteExpressionTree(((global::System.Linq.Expressions.Expression)staticResult));
            }

            [DebuggerHidden()]
            public global::System.Int64 __Expr66Get()
            {
                return RequestFormDetail.Id;
            }

            public global::System.Int64 ValueType___Expr66Get()
            {
                GetValueTypeValues();
                return __Expr66Get();
            }

            /// <summary>
            /// Same variable as the IDictionary reads elsewhere, but typed as the concrete
            /// Dictionary; the Validate check for DeploymentRequestTokens expects Dictionary, so
            /// this typing must stay.
            /// </summary>
            internal global::System.Linq.Expressions.Expression __Expr67GetTree()
            {
                global::System.Linq.Expressions.Expression<global::System.Func<global::System.Collections.Generic.Dictionary<global::System.String, global::System.String>>> staticResult = 
                () => DeploymentRequestTokens
;
                return RewriteExpressionTree(((global::System.Linq.Expressions.Expression)staticResult));
            }

            /// <summary>
            /// Returning the member with no cast means DeploymentRequestTokens is declared here as
            /// Dictionary&lt;string, string&gt; or a subtype, which is also why the IDictionary
            /// reads in __Expr57 and __Expr71 accept it.
            /// </summary>
            [DebuggerHidden()]
            public global::System.Collections.Generic.Dictionary<global::System.String, global::System.String> __Expr67Get()
            {
                return DeploymentRequestTokens;
            }

            public global::System.Collections.Generic.Dictionary<global::System.String, global::System.String> ValueType___Expr67Get()
            {
                GetValueTypeValues();
                return __Expr67Get();
            }

            /// <summary>
            /// Another RequestFormDetail read identical to __Expr55; __Expr69, __Expr78 and
            /// __Expr82 are separate copies, each tree and getter pair kept in step on its own.
            /// </summary>
            internal global::System.Linq.Expressions.Expression __Expr69GetTree()
            {
                global::System.Linq.Expressions.Expression<global::System.Func<global::Trisul.Workflows.Contracts.Models.RequestForm.SubmittedRequestFormDetails>> staticResult = 
                () => RequestFormDetail
;
                return RewriteExpressionTree(((global::System.Linq.Expressions.Expression)staticResult));
            }

            [DebuggerHidden()]
            public global::Trisul.Workflows.Contracts.Models.RequestForm.SubmittedRequestFormDetails __Expr69Get()
            {
                return RequestFormDetail;
            }

            public global::Trisul.Workflows.Contracts.Models.RequestForm.SubmittedRequestFormDetails ValueType___Expr69Get()
            {
                GetValueTypeValues();
                return __Expr69Get();
            }

            /// <summary>
            /// Identical to __Expr56: the whole DeploymentInfo, with no member access.
            /// </summary>
            internal global::System.Linq.Expressions.Expression __Expr70GetTree()
            {
                global::System.Linq.Expressions.Expression<global::System.Func<global::SelbeLix.WAP.VConnect.DataContracts.DeploymentInfoOut>> staticResult = 
                () => DeploymentInfo
;
                return RewriteExpressionTree(((global::System.Linq.Expressions.Expression)staticResult));
            }

            [DebuggerHidden()]
            public global::SelbeLix.WAP.VConnect.DataContracts.DeploymentInfoOut __Expr70Get()
            {
                return DeploymentInfo;
            }

            public global::SelbeLix.WAP.VConnect.DataContracts.DeploymentInfoOut ValueType___Expr70Get()
            {
                GetValueTypeValues();
                return __Expr70Get();
            }

            /// <summary>
            /// Identical to __Expr57: the tokens typed as IDictionary&lt;string, string&gt;.
            /// </summary>
            internal global::System.Linq.Expressions.Expression __Expr71GetTree()
            {
                global::System.Linq.Expressions.Expression<global::System.Func<global::System.Collections.Generic.IDictionary<global::System.String, global::System.String>>> staticResult = 
                () => DeploymentRequestTokens
;
                return RewriteExpressionTree(((global::System.Linq.Expressions.Expression)staticResult));
            }

            [DebuggerHidden()]
            public global::System.Collections.Generic.IDictionary<global::System.String, global::System.String> __Expr71Get()
            {
                return DeploymentRequestTokens;
            }

            public global::System.Collections.Generic.IDictionary<global::System.String, global::System.String> ValueType___Expr71Get()
            {
                GetValueTypeValues();
                return __Expr71Get();
            }

            internal global::System.Linq.Expressions.Expression __Expr72GetTree()
            {
                // Repeats the EmailId-then-UserId fallback of __Expr58; editing one of these two
                // expressions leaves the other unchanged.
                global::System.Linq.Expressions.Expression<global::System.Func<global::System.String>> staticResult = 
                () => RequestedUserInfo.EmailId
 ?? RequestedUserInfo.UserId
;
                return RewriteExpressionTree(((global::System.Linq.Expressions.Expression)staticResult));
            }

            [DebuggerHidden()]
            public global::System.String __Expr72Get()
            {
                return (RequestedUserInfo.EmailId ?? RequestedUserInfo.UserId);
            }

            public global::System.String ValueType___Expr72Get()
            {
                GetValueTypeValues();
                return __Expr72Get();
            }

            /// <summary>
            /// Identical to __Expr59: ManagerUserId with no fallback.
            /// </summary>
            internal global::System.Linq.Expressions.Expression __Expr73GetTree()
            {
                global::System.Linq.Expressions.Expression<global::System.Func<global::System.String>> staticResult = 
                () => RequestedUserInfo.ManagerUserId
;
                return RewriteExpressionTree(((global::System.Linq.Expressions.Expression)staticResult));
            }

            [DebuggerHidden()]
            public global::System.String __Expr73Get()
            {
                return RequestedUserInfo.ManagerUserId;
            }

            public global::System.String ValueType___Expr73Get()
            {
                GetValueTypeValues();
                return __Expr73Get();
            }

            /// <summary>
            /// Identical to __Expr60; reads the slot 13 copy.
            /// </summary>
            internal global::System.Linq.Expressions.Expression __Expr74GetTree()
            {
                global::System.Linq.Expressions.Expression<global::System.Func<global::System.Boolean>> staticResult = 
                () => IsIgnoreEmailSendErrors
;
                return RewriteExpressionTree(((global::System.Linq.Expressions.Expression)staticResult));
            }

            [DebuggerHidden()]
            public global::System.Boolean __Expr74Get()
            {
                return IsIgnoreEmailSendErrors;
            }

            public global::System.Boolean ValueType___Expr74Get()
            {
                GetValueTypeValues();
                return __Expr74Get();
            }

            internal global::System.Linq.Expressions.Expression __Expr75GetTree()
            {
                // Reads Tier2ApprovalTier, the string Validate expects at slot 9; it is not among
                // the fields GetValueTypeValues copies.
                global::System.Linq.Expressions.Expression<global::System.Func<global::System.String>> staticResult = 
                () => Tier2ApprovalTier
;
                return RewriteExpressionTree(((global::System.Linq.Expressions.Expression)staticResult));
            }

            [DebuggerHidden()]
            public global::System.String __Expr75Get()
            {
                return Tier2ApprovalTier;
            }

            public global::System.String ValueType___Expr75Get()
            {
                GetValueTypeValues();
                return __Expr75Get();
            }

            internal global::System.Linq.Expressions.Expression __Expr76GetTree()
            {
                // Built by hand as an array-init tree rather than a lambda; yields a one-element
                // sequence holding Approver.
                global::System.Linq.Expressions.Expression<global::System.Func<global::System.Collections.Generic.IEnumerable<global::Trisul.Workflows.Contracts.Models.RequestManagement.ParticipantRoles>>> staticResult = global::System.Linq.Expressions.Expression.Lambda<global::System.Func<global::System.Collections.Generic.IEnumerable<global::Trisul.Workflows.Contracts.Models.RequestManagement.ParticipantRoles>>>(((global::System.Linq.Expressions.Expression)(global::System.Linq.Expressions.Expression.NewArrayInit(typeof(global::Trisul.Workflows.Contracts.Models.RequestManagement.ParticipantRoles), new global::System.Linq.Expressions.Expression[] {
                    global::System.Linq.Expressions.Expression.Constant(global::Trisul.Workflows.Contracts.Models.RequestManagement.ParticipantRoles.Approver, typeof(global::Trisul.Workflows.Contracts.Models.RequestManagement.ParticipantRoles))}))), new global::System.Linq.Expressions.ParameterExpression[0]);
                return RewriteExpressionTree(((global::System.Linq.Expressions.Expression)staticResult));
            }

            /// <summary>
            /// Allocates a new array on every call, so a caller that casts the sequence back to an
            /// array and changes it cannot affect later evaluations.
            /// </summary>
            [DebuggerHidden()]
            public global::System.Collections.Generic.IEnumerable<global::Trisul.Workflows.Contracts.Models.RequestManagement.ParticipantRoles> __Expr76Get()
            {
                return new global::Trisul.Workflows.Contracts.Models.RequestManagement.ParticipantRoles[] {
                        global::Trisul.Workflows.Contracts.Models.RequestManagement.ParticipantRoles.Approver};
            }

            public global::System.Collections.Generic.IEnumerable<global::Trisul.Workflows.Contracts.Models.RequestManagement.ParticipantRoles> ValueType___Expr76Get()
            {
                GetValueTypeValues();
                return __Expr76Get();
            }

            /// <summary>
            /// Identical RequestFormDetail read with its own expression id.
            /// </summary>
            internal global::System.Linq.Expressions.Expression __Expr78GetTree()
            {
                global::System.Linq.Expressions.Expression<global::System.Func<global::Trisul.Workflows.Contracts.Models.RequestForm.SubmittedRequestFormDetails>> staticResult = 
                () => RequestFormDetail
;
                return RewriteExpressionTree(((global::System.Linq.Expressions.Expression)staticResult));
            }

            [DebuggerHidden()]
            public global::Trisul.Workflows.Contracts.Models.RequestForm.SubmittedRequestFormDetails __Expr78Get()
            {
                return RequestFormDetail;
            }

            public global::Trisul.Workflows.Contracts.Models.RequestForm.SubmittedRequestFormDetails ValueType___Expr78Get()
            {
                GetValueTypeValues();
                return __Expr78Get();
            }

            internal global::System.Linq.Expressions.Expression __Expr79GetTree()
            {
                // Reads PossibleTier2ApprovalOutcomes, which Validate requires at slot 3 to be
                // exactly List<string>.
                global::System.Linq.Expressions.Expression<global::System.Func<global::System.Collections.Generic.List<global::System.String>>> staticResult = 
                () => PossibleTier2ApprovalOutcomes
;
                return RewriteExpressionTree(((global::System.Linq.Expressions.Expression)staticResult));
            }

            /// <summary>
            /// Returns the list instance itself, not a copy; adding or removing outcomes through it
            /// changes the list every later read of this member sees.
            /// </summary>
            [DebuggerHidden()]
            public global::System.Collections.Generic.List<global::System.String> __Expr79Get()
            {
                return PossibleTier2ApprovalOutcomes;
            }

            public global::System.Collections.Generic.List<global::System.String> ValueType___Expr79Get()
            {
                GetValueTypeValues();
                return __Expr79Get();
            }

            internal global::System.Linq.Expressions.Expression __Expr80GetTree()
            {
                // Reads TierApprovalResult, which Validate expects at slot 14 as
                // List<PromptResponse>; as with the outcome list, the returned reference is
                // shared, not copied.
                global::System.Linq.Expressions.Expression<global::System.Func<global::System.Collections.Generic.List<global::Trisul.Workflows.Contracts.Models.RequestManagement.PromptResponse>>> staticResult = 
                () => TierApprovalResult
;
                return RewriteExpressionTree(((global::System.Linq.Expressions.Expression)staticResult));
            }

            [DebuggerHidden()]
            public global::System.Collections.Generic.List<global::Trisul.Workflows.Contracts.Models.RequestManagement.PromptResponse> __Expr80Get()
            {
                return TierApprovalResult;
            }

            public global::System.Collections.Generic.List<global::Trisul.Workflows.Contracts.Models.RequestManagement.PromptResponse> ValueType___Expr80Get()
            {
                GetValueTypeValues();
                return __Expr80Get();
            }

            /// <summary>
            /// Identical RequestFormDetail read with its own expression id.
            /// </summary>
            internal global::System.Linq.Expressions.Expression __Expr82GetTree()
            {
                global::System.Linq.Expressions.Expression<global::System.Func<global::Trisul.Workflows.Contracts.Models.RequestForm.SubmittedRequestFormDetails>> staticResult = 
                () => RequestFormDetail
;
                return RewriteExpressionTree(((global::System.Linq.Expressions.Expression)staticResult));
            }

            [DebuggerHidden()]
            public global::Trisul.Workflows.Contracts.Models.RequestForm.SubmittedRequestFormDetails __Expr82Get()
            {
                return RequestFormDetail;
            }

            public global::Trisul.Workflows.Contracts.Models.RequestForm.SubmittedRequestFormDetails ValueType___Expr82Get()
            {
                GetValueTypeValues();
                return __Expr82Get();
            }

            internal global::System.Linq.Expressions.Expression __Expr83GetTree()
            {
                // Throws if TierApprovalOutcome is null. ToUpper uses the current culture, so
                // outcome comparisons depend on the host's culture settings.
                global::System.Linq.Expressions.Expression<global::System.Func<global::System.String>> staticResult = 
                () => TierApprovalOutcome.ToUpper()
;
                return RewriteExpressionTree(((global::System.Linq.Expressions.Expression)staticResult));
            }

            /// <summary>
            /// Example: an outcome of "Approved" yields "APPROVED", so any casing of the same word
            /// compares equal once upper-cased.
            /// </summary>
            [DebuggerHidden()]
            public global::System.String __Expr83Get()
            {
                return (TierApprovalOutcome.ToUpper());
            }

            public global::System.String ValueType___Expr83Get()
            {
                GetValueTypeValues();
                return __Expr83Get();
            }

            /// <summary>
            /// Only bool, long and int variables are copied here; reference-typed variables are
            /// read through their locations, so a new value-type variable must be added both here
            /// and in Validate with the same index.
            /// </summary>
            protected override void GetValueTypeValues()
            {
                // Indexes are relative to locationsOffset and must equal the positions checked in
                // Validate, e.g. IsApproved at 5 and ActiveDeploymentsCount at 15.
                IsApproved = ((bool)(GetVariableValue((5 + locationsOffset))));
                // Each cast unboxes the stored object, so a null, or a boxed value of another
                // type, in the slot throws; a boxed int at slot 10 fails the long cast. With
                // locationsOffset 4, these three lines read locations 14, 17 and 19.
                DeploymentRequestId = ((long)(GetVariableValue((10 + locationsOffset))));
                IsIgnoreEmailSendErrors = ((bool)(GetVariableValue((13 + locationsOffset))));
                ActiveDeploymentsCount = ((int)(GetVariableValue((15 + locationsOffset))));
                // The base context refreshes its own value-type fields after this scope's, so a
                // single call brings both scopes up to date.
                base.GetValueTypeValues();
            }

            /// <summary>
            /// Checks that the environment holds this scope's sixteen variables with the expected
            /// names and types before compiled expressions are used; returns false on any mismatch.
            /// </summary>
            public static bool Validate(IList<LocationReference> locationReferences, bool validateLocationCount, int offset)
            {
                // With fewer than sixteen locations the index arithmetic below would go out of
                // range, so fail first.
                if ((validateLocationCount && (locationReferences.Count < 16)))
                {
                    return false;
                }
                // Without count validation the caller's offset is used as given, and the caller
                // must make sure offset + 15 is a valid index.
                if (validateLocationCount)
                {
                    // When counting, this scope's variables are taken as the last sixteen; e.g.
                    // twenty references give offset 4, so AssignedDepartment is read from index 5.
                    offset = (locationReferences.Count - 16);
                }
                // Index 0 of this scope is never checked here; slots 1 to 15 are.
                expectedLocationsCount = 16;
                // Name and Type must both match; the Type test is equality, so a variable declared
                // as a subtype or an interface of the expected type is rejected. The first
                // mismatch returns false and skips the remaining checks.
                if (((locationReferences[(offset + 1)].Name != "AssignedDepartment") 
                            || (locationReferences[(offset + 1)].Type != typeof(string))))
                {
                    return false;
                }
                if (((locationReferences[(offset + 2)].Name != "PossibleTier1ApprovalOutcomes") 
                            || (locationReferences[(offset + 2)].Type != typeof(List<string>))))
                {
                    return false;
                }
                if (((locationReferences[(offset + 3)].Name != "PossibleTier2ApprovalOutcomes") 
                            || (locationReferences[(offset + 3)].Type != typeof(List<string>))))
                {
                    return false;
                }
                if (((locationReferences[(offset + 4)].Name != "TierApprovalOutcome") 
                            || (locationReferences[(offset + 4)].Type != typeof(string))))
                {
                    return false;
                }
                // Slot 5 is left out of this run of checks and verified with the other value types
                // further down; the order only changes which check fails first, not the result.
                if (((locationReferences[(offset + 6)].Name != "RequestedUserInfo") 
                            || (locationReferences[(offset + 6)].Type != typeof(Trisul.Workflows.Contracts.Models.RequestManagement.User))))
                {
                    return false;
                }
                if (((locationReferences[(offset + 7)].Name != "BudgetFieldData") 
                            || (locationReferences[(offset + 7)].Type != typeof(Trisul.Workflows.Contracts.Models.RequestForm.RequestFormFieldData))))
                {
                    return false;
                }
                if (((locationReferences[(offset + 8)].Name != "Tier1ApprovalTier") 
                            || (locationReferences[(offset + 8)].Type != typeof(string))))
                {
                    return false;
                }
                if (((locationReferences[(offset + 9)].Name != "Tier2ApprovalTier") 
                            || (locationReferences[(offset + 9)].Type != typeof(string))))
                {
                    return false;
                }
                if (((locationReferences[(offset + 11)].Name != "DeploymentInfo") 
                            || (locationReferences[(offset + 11)].Type != typeof(SelbeLix.WAP.VConnect.DataContracts.DeploymentInfoOut))))
                {
                    return false;
                }
                // For example, a variable declared as IDictionary<string, string> at this slot
                // fails here, even though the IDictionary reads would accept its value.
                if (((locationReferences[(offset + 12)].Name != "DeploymentRequestTokens") 
                            || (locationReferences[(offset + 12)].Type != typeof(Dictionary<string, string>))))
                {
                    return false;
                }
                if (((locationReferences[(offset + 14)].Name != "TierApprovalResult") 
                            || (locationReferences[(offset + 14)].Type != typeof(List<Trisul.Workflows.Contracts.Models.RequestManagement.PromptResponse>))))
                {
                    return false;
                }
                // The value-type slots 5, 10, 13 and 15 are checked last; they are exactly the
                // indexes GetValueTypeValues reads, each with the type its cast expects.
                if (((locationReferences[(offset + 5)].Name != "IsApproved") 
                            || (locationReferences[(offset + 5)].Type != typeof(bool))))
                {
                    return false;
                }
                if (((locationReferences[(offset + 10)].Name != "DeploymentRequestId") 
                            || (locationReferences[(offset + 10)].Type != typeof(long))))
                {
                    return false;
                }
                if (((locationReferences[(offset + 13)].Name != "IsIgnoreEmailSendErrors") 
                            || (locationReferences[(offset + 13)].Type != typeof(bool))))
                {
                    return false;
                }
                if (((locationReferences[(offset + 15)].Name != "ActiveDeploymentsCount") 
                            || (locationReferences[(offset + 15)].Type != typeof(int))))
                {
                    return false;
                }
                // Passes false so the parent scope validates at the same offset instead of
                // recomputing it.
                return TwoTierDeploymentRequest_TypedDataContext1_ForReadOnly.Validate(locationReferences, false, offset);
            }
        }
    }
}
