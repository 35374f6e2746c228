/*
 * Supplies the read-only values the TwoTierDeploymentRequest activity reads at run time. Each
 * numbered expression comes in three forms that must agree. The GetTree method builds an
 * Expression<Func<T>> and returns whatever RewriteExpressionTree makes of it. The Get method
 * computes the same value directly from data context members such as RequestFormDetail, the tier
 * names, TierApprovalOutcome and DeploymentRequestTokens. The ValueType___ method calls
 * GetValueTypeValues before delegating to Get. The values cover the request id read from the form,
 * approval tiers and roles, outcome checks, the rejection text, status constants, mail tokens and
 * recipients, and a wait on active deployments.
 */
using System;
using System.Activities;
using System.Activities.XamlIntegration;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using SelbeLix.Operations.Common;
using Trisul.Workflows.Contracts.Models.RequestForm;
using Trisul.Workflows.Contracts.Models.RequestManagement;
namespace SelbeLix.WAP.VConnect.Workflows.Activities
{
  public partial class TwoTierDeploymentRequest : System.Activities.Activity, ISupportInitialize, ICompiledExpressionRoot
  {
    private partial class TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly:TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext1_ForReadOnly
    {
      /// <summary>
      /// Tree form of the request id lookup; its lambda body is the same expression as __Expr5Get,
      /// so a change to one needs the same change to the other.
      /// </summary>
      internal Expression __Expr5GetTree()
      {
        // Single returns the one field whose Name equals "DeploymentRequestId", ignoring case
        // under the invariant culture, so "deploymentrequestid" also matches. If no field matches,
        // or two do (for example "DeploymentRequestId" and "DEPLOYMENTREQUESTID"), Single throws
        // InvalidOperationException rather than picking one. A field with a null Name throws
        // NullReferenceException at Equals. The int comes from ReadAsNumber on the matched field.
        Expression<Func<int>> __Expr5Tree = () => Enumerable.Single<RequestFormFieldData>(RequestFormDetail.Fields , r => r.Name.Equals("DeploymentRequestId" , StringComparison.InvariantCultureIgnoreCase)).ReadAsNumber();
        // Callers get the result of RewriteExpressionTree, not the raw lambda; every GetTree
        // method below ends the same way.
        return RewriteExpressionTree(__Expr5Tree);
      }
      /// <summary>
      /// DebuggerHidden stops the debugger from stepping into this body, but exceptions from Single
      /// or ReadAsNumber still reach the caller.
      /// </summary>
      [DebuggerHidden]
      public int __Expr5Get()
      {
        return Enumerable.Single<RequestFormFieldData>(RequestFormDetail.Fields , r => r.Name.Equals("DeploymentRequestId" , StringComparison.InvariantCultureIgnoreCase)).ReadAsNumber();
      }
      /// <summary>
      /// GetValueTypeValues runs first, so whatever it sets up is in place before __Expr5Get reads
      /// the form fields. Every ValueType___ method in this class keeps this same two-step order.
      /// </summary>
      public int ValueType___Expr5Get()
      {
        GetValueTypeValues();
        return this.__Expr5Get();
      }
      internal Expression __Expr8GetTree()
      {
        // Expressions 8, 12, 16, 21 and 34 all yield RequestFormDetail unchanged and differ only
        // in their number.
        Expression<Func<SubmittedRequestFormDetails>> __Expr8Tree = () => RequestFormDetail;
        return RewriteExpressionTree(__Expr8Tree);
      }
      [DebuggerHidden]
      public SubmittedRequestFormDetails __Expr8Get()
      {
        return RequestFormDetail;
      }
      public SubmittedRequestFormDetails ValueType___Expr8Get()
      {
        GetValueTypeValues();
        return this.__Expr8Get();
      }
      internal Expression __Expr9GetTree()
      {
        // Passes Tier1ApprovalTier through as stored, null included.
        Expression<Func<string>> __Expr9Tree = () => Tier1ApprovalTier;
        return RewriteExpressionTree(__Expr9Tree);
      }
      [DebuggerHidden]
      public string __Expr9Get()
      {
        return Tier1ApprovalTier;
      }
      public string ValueType___Expr9Get()
      {
        GetValueTypeValues();
        return this.__Expr9Get();
      }
      internal Expression __Expr10GetTree()
      {
        // Built by hand rather than from a lambda: a lambda with no parameters whose body is
        // NewArrayInit of one element, the Tier1 constant. The constant is boxed to object and
        // then typed as ParticipantRoles, so the element type matches the array type.
        Expression<Func<IEnumerable<ParticipantRoles>>> __Expr10Tree = Expression.Lambda<Func<IEnumerable<ParticipantRoles>>>(Expression.NewArrayInit(typeof(ParticipantRoles) , new Expression[]{Expression.Constant((object)ParticipantRoles.Tier1 , typeof(ParticipantRoles))}) , new ParameterExpression[]{});
        return RewriteExpressionTree(__Expr10Tree);
      }
      [DebuggerHidden]
      public IEnumerable<ParticipantRoles> __Expr10Get()
      {
        // A new one-element array holding Tier1 is created on each call.
        return new ParticipantRoles[]{ParticipantRoles.Tier1};
      }
      public IEnumerable<ParticipantRoles> ValueType___Expr10Get()
      {
        GetValueTypeValues();
        return this.__Expr10Get();
      }
      internal Expression __Expr12GetTree()
      {
        Expression<Func<SubmittedRequestFormDetails>> __Expr12Tree = () => RequestFormDetail;
        return RewriteExpressionTree(__Expr12Tree);
      }
      [DebuggerHidden]
      public SubmittedRequestFormDetails __Expr12Get()
      {
        return RequestFormDetail;
      }
      public SubmittedRequestFormDetails ValueType___Expr12Get()
      {
        GetValueTypeValues();
        return this.__Expr12Get();
      }
      internal Expression __Expr13GetTree()
      {
        // Returns the PossibleTier1ApprovalOutcomes list itself, so it is the same list the
        // activity holds.
        Expression<Func<List<string>>> __Expr13Tree = () => PossibleTier1ApprovalOutcomes;
        return RewriteExpressionTree(__Expr13Tree);
      }
      [DebuggerHidden]
      public List<string> __Expr13Get()
      {
        return PossibleTier1ApprovalOutcomes;
      }
      public List<string> ValueType___Expr13Get()
      {
        GetValueTypeValues();
        return this.__Expr13Get();
      }
      internal Expression __Expr14GetTree()
      {
        // Passes through the TierApprovalResult list of PromptResponse items.
        Expression<Func<List<PromptResponse>>> __Expr14Tree = () => TierApprovalResult;
        return RewriteExpressionTree(__Expr14Tree);
      }
      [DebuggerHidden]
      public List<PromptResponse> __Expr14Get()
      {
        return TierApprovalResult;
      }
      public List<PromptResponse> ValueType___Expr14Get()
      {
        GetValueTypeValues();
        return this.__Expr14Get();
      }
      internal Expression __Expr16GetTree()
      {
        Expression<Func<SubmittedRequestFormDetails>> __Expr16Tree = () => RequestFormDetail;
        return RewriteExpressionTree(__Expr16Tree);
      }
      [DebuggerHidden]
      public SubmittedRequestFormDetails __Expr16Get()
      {
        return RequestFormDetail;
      }
      public SubmittedRequestFormDetails ValueType___Expr16Get()
      {
        GetValueTypeValues();
        return this.__Expr16Get();
      }
      internal Expression __Expr17GetTree()
      {
        // Upper-cases the outcome under the current culture, so "approved" becomes "APPROVED"
        // before any comparison. A null TierApprovalOutcome throws NullReferenceException here.
        Expression<Func<string>> __Expr17Tree = () => TierApprovalOutcome.ToUpper();
        return RewriteExpressionTree(__Expr17Tree);
      }
      [DebuggerHidden]
      public string __Expr17Get()
      {
        return TierApprovalOutcome.ToUpper();
      }
      public string ValueType___Expr17Get()
      {
        GetValueTypeValues();
        return this.__Expr17Get();
      }
      internal Expression __Expr18GetTree()
      {
        // Builds the message from the raw outcome, not the upper-cased one. For example, "maybe"
        // gives "Invalid Response 'maybe'". A null outcome gives "Invalid Response ''", because
        // string.Format writes null arguments as empty text.
        Expression<Func<string>> __Expr18Tree = () => string.Format("Invalid Response \'{0}\'" , TierApprovalOutcome);
        return RewriteExpressionTree(__Expr18Tree);
      }
      [DebuggerHidden]
      public string __Expr18Get()
      {
        return string.Format("Invalid Response \'{0}\'" , TierApprovalOutcome);
      }
      public string ValueType___Expr18Get()
      {
        GetValueTypeValues();
        return this.__Expr18Get();
      }
      internal Expression __Expr19GetTree()
      {
        // Reads Id as a long. Expressions 25 and 39 read the same Id, and all three throw
        // NullReferenceException if RequestFormDetail is null.
        Expression<Func<long>> __Expr19Tree = () => RequestFormDetail.Id;
        return RewriteExpressionTree(__Expr19Tree);
      }
      [DebuggerHidden]
      public long __Expr19Get()
      {
        return RequestFormDetail.Id;
      }
      public long ValueType___Expr19Get()
      {
        GetValueTypeValues();
        return this.__Expr19Get();
      }
      internal Expression __Expr21GetTree()
      {
        Expression<Func<SubmittedRequestFormDetails>> __Expr21Tree = () => RequestFormDetail;
        return RewriteExpressionTree(__Expr21Tree);
      }
      [DebuggerHidden]
      public SubmittedRequestFormDetails __Expr21Get()
      {
        return RequestFormDetail;
      }
      public SubmittedRequestFormDetails ValueType___Expr21Get()
      {
        GetValueTypeValues();
        return this.__Expr21Get();
      }
      internal Expression __Expr22GetTree()
      {
        // True whenever Tier2ApprovalTier holds any string, the empty string included. Only null
        // gives false, so an empty name still counts as a second tier.
        Expression<Func<bool>> __Expr22Tree = () => Tier2ApprovalTier != null;
        return RewriteExpressionTree(__Expr22Tree);
      }
      [DebuggerHidden]
      public bool __Expr22Get()
      {
        return Tier2ApprovalTier != null;
      }
      public bool ValueType___Expr22Get()
      {
        GetValueTypeValues();
        return this.__Expr22Get();
      }
      internal Expression __Expr24GetTree()
      {
        // Passes the IsApproved flag through unchanged.
        Expression<Func<bool>> __Expr24Tree = () => IsApproved;
        return RewriteExpressionTree(__Expr24Tree);
      }
      [DebuggerHidden]
      public bool __Expr24Get()
      {
        return IsApproved;
      }
      public bool ValueType___Expr24Get()
      {
        GetValueTypeValues();
        return this.__Expr24Get();
      }
      internal Expression __Expr25GetTree()
      {
        Expression<Func<long>> __Expr25Tree = () => RequestFormDetail.Id;
        return RewriteExpressionTree(__Expr25Tree);
      }
      [DebuggerHidden]
      public long __Expr25Get()
      {
        return RequestFormDetail.Id;
      }
      public long ValueType___Expr25Get()
      {
        GetValueTypeValues();
        return this.__Expr25Get();
      }
      internal Expression __Expr26GetTree()
      {
        // Constant Rejected status; expression 29 yields the same value.
        Expression<Func<DeploymentRequestStatus>> __Expr26Tree = () => DeploymentRequestStatus.Rejected;
        return RewriteExpressionTree(__Expr26Tree);
      }
      [DebuggerHidden]
      public DeploymentRequestStatus __Expr26Get()
      {
        return DeploymentRequestStatus.Rejected;
      }
      public DeploymentRequestStatus ValueType___Expr26Get()
      {
        GetValueTypeValues();
        return this.__Expr26Get();
      }
      internal Expression __Expr27GetTree()
      {
        // Expressions 27, 31, 42, 48 and 52 all return DeploymentRequestId as a long, while
        // expression 5 reads the id from the form as an int.
        Expression<Func<long>> __Expr27Tree = () => DeploymentRequestId;
        return RewriteExpressionTree(__Expr27Tree);
      }
      [DebuggerHidden]
      public long __Expr27Get()
      {
        return DeploymentRequestId;
      }
      public long ValueType___Expr27Get()
      {
        GetValueTypeValues();
        return this.__Expr27Get();
      }
      internal Expression __Expr28GetTree()
      {
        // Names the tier in the rejection text and prefers the second tier. With Tier2ApprovalTier
        // "B" and Tier1ApprovalTier "A", the text ends "Approval Tier: B". With Tier2 null it ends
        // "A". With both null, concatenation treats null as empty, so the text ends right after
        // "Approval Tier: ".
        Expression<Func<string>> __Expr28Tree = () => "Deployment Request Approval Rejected. Approval Tier: " + (Tier2ApprovalTier ?? Tier1ApprovalTier);
        return RewriteExpressionTree(__Expr28Tree);
      }
      [DebuggerHidden]
      public string __Expr28Get()
      {
        return "Deployment Request Approval Rejected. Approval Tier: " + (Tier2ApprovalTier ?? Tier1ApprovalTier);
      }
      public string ValueType___Expr28Get()
      {
        GetValueTypeValues();
        return this.__Expr28Get();
      }
      internal Expression __Expr29GetTree()
      {
        Expression<Func<DeploymentRequestStatus>> __Expr29Tree = () => DeploymentRequestStatus.Rejected;
        return RewriteExpressionTree(__Expr29Tree);
      }
      [DebuggerHidden]
      public DeploymentRequestStatus __Expr29Get()
      {
        return DeploymentRequestStatus.Rejected;
      }
      public DeploymentRequestStatus ValueType___Expr29Get()
      {
        GetValueTypeValues();
        return this.__Expr29Get();
      }
      internal Expression __Expr31GetTree()
      {
        Expression<Func<long>> __Expr31Tree = () => DeploymentRequestId;
        return RewriteExpressionTree(__Expr31Tree);
      }
      [DebuggerHidden]
      public long __Expr31Get()
      {
        return DeploymentRequestId;
      }
      public long ValueType___Expr31Get()
      {
        GetValueTypeValues();
        return this.__Expr31Get();
      }
      internal Expression __Expr32GetTree()
      {
        // DeploymentRequestTokens typed as Dictionary<string, string>; expression 53 has the same
        // form.
        Expression<Func<Dictionary<string, string>>> __Expr32Tree = () => DeploymentRequestTokens;
        return RewriteExpressionTree(__Expr32Tree);
      }
      [DebuggerHidden]
      public Dictionary<string, string> __Expr32Get()
      {
        return DeploymentRequestTokens;
      }
      public Dictionary<string, string> ValueType___Expr32Get()
      {
        GetValueTypeValues();
        return this.__Expr32Get();
      }
      internal Expression __Expr34GetTree()
      {
        Expression<Func<SubmittedRequestFormDetails>> __Expr34Tree = () => RequestFormDetail;
        return RewriteExpressionTree(__Expr34Tree);
      }
      [DebuggerHidden]
      public SubmittedRequestFormDetails __Expr34Get()
      {
        return RequestFormDetail;
      }
      public SubmittedRequestFormDetails ValueType___Expr34Get()
      {
        GetValueTypeValues();
        return this.__Expr34Get();
      }
      internal Expression __Expr35GetTree()
      {
        // Same DeploymentRequestTokens value as expression 32, but typed as IDictionary<string,
        // string>, so the tree's body converts it to the interface. Expression 43 repeats this
        // form.
        Expression<Func<IDictionary<string, string>>> __Expr35Tree = () => DeploymentRequestTokens;
        return RewriteExpressionTree(__Expr35Tree);
      }
      [DebuggerHidden]
      public IDictionary<string, string> __Expr35Get()
      {
        return DeploymentRequestTokens;
      }
      public IDictionary<string, string> ValueType___Expr35Get()
      {
        GetValueTypeValues();
        return this.__Expr35Get();
      }
      internal Expression __Expr36GetTree()
      {
        // Uses EmailId when it is not null, otherwise UserId. An empty EmailId is not null, so it
        // is kept and UserId is not tried. A null RequestedUserInfo throws NullReferenceException.
        Expression<Func<string>> __Expr36Tree = () => RequestedUserInfo.EmailId ?? RequestedUserInfo.UserId;
        return RewriteExpressionTree(__Expr36Tree);
      }
      [DebuggerHidden]
      public string __Expr36Get()
      {
        return RequestedUserInfo.EmailId ?? RequestedUserInfo.UserId;
      }
      public string ValueType___Expr36Get()
      {
        GetValueTypeValues();
        return this.__Expr36Get();
      }
      internal Expression __Expr37GetTree()
      {
        // Passes ManagerUserId through, null included, with no fallback.
        Expression<Func<string>> __Expr37Tree = () => RequestedUserInfo.ManagerUserId;
        return RewriteExpressionTree(__Expr37Tree);
      }
      [DebuggerHidden]
      public string __Expr37Get()
      {
        return RequestedUserInfo.ManagerUserId;
      }
      public string ValueType___Expr37Get()
      {
        GetValueTypeValues();
        return this.__Expr37Get();
      }
      internal Expression __Expr38GetTree()
      {
        // Passes IsIgnoreEmailSendErrors through; expression 45 yields the same flag.
        Expression<Func<bool>> __Expr38Tree = () => IsIgnoreEmailSendErrors;
        return RewriteExpressionTree(__Expr38Tree);
      }
      [DebuggerHidden]
      public bool __Expr38Get()
      {
        return IsIgnoreEmailSendErrors;
      }
      public bool ValueType___Expr38Get()
      {
        GetValueTypeValues();
        return this.__Expr38Get();
      }
      internal Expression __Expr39GetTree()
      {
        Expression<Func<long>> __Expr39Tree = () => RequestFormDetail.Id;
        return RewriteExpressionTree(__Expr39Tree);
      }
      [DebuggerHidden]
      public long __Expr39Get()
      {
        return RequestFormDetail.Id;
      }
      public long ValueType___Expr39Get()
      {
        GetValueTypeValues();
        return this.__Expr39Get();
      }
      internal Expression __Expr40GetTree()
      {
        // Constant Approved status, the counterpart of the Rejected constants in expressions 26
        // and 29.
        Expression<Func<DeploymentRequestStatus>> __Expr40Tree = () => DeploymentRequestStatus.Approved;
        return RewriteExpressionTree(__Expr40Tree);
      }
      [DebuggerHidden]
      public DeploymentRequestStatus __Expr40Get()
      {
        return DeploymentRequestStatus.Approved;
      }
      public DeploymentRequestStatus ValueType___Expr40Get()
      {
        GetValueTypeValues();
        return this.__Expr40Get();
      }
      internal Expression __Expr42GetTree()
      {
        Expression<Func<long>> __Expr42Tree = () => DeploymentRequestId;
        return RewriteExpressionTree(__Expr42Tree);
      }
      [DebuggerHidden]
      public long __Expr42Get()
      {
        return DeploymentRequestId;
      }
      public long ValueType___Expr42Get()
      {
        GetValueTypeValues();
        return this.__Expr42Get();
      }
      internal Expression __Expr43GetTree()
      {
        Expression<Func<IDictionary<string, string>>> __Expr43Tree = () => DeploymentRequestTokens;
        return RewriteExpressionTree(__Expr43Tree);
      }
      [DebuggerHidden]
      public IDictionary<string, string> __Expr43Get()
      {
        return DeploymentRequestTokens;
      }
      public IDictionary<string, string> ValueType___Expr43Get()
      {
        GetValueTypeValues();
        return this.__Expr43Get();
      }
      internal Expression __Expr44GetTree()
      {
        // Hand-built like expression 10, but with two constants in order, Tier2 then Admin, each
        // boxed and then typed as ParticipantRoles.
        Expression<Func<IEnumerable<ParticipantRoles>>> __Expr44Tree = Expression.Lambda<Func<IEnumerable<ParticipantRoles>>>(Expression.NewArrayInit(typeof(ParticipantRoles) , new Expression[]{Expression.Constant((object)ParticipantRoles.Tier2 , typeof(ParticipantRoles)) , Expression.Constant((object)ParticipantRoles.Admin , typeof(ParticipantRoles))}) , new ParameterExpression[]{});
        return RewriteExpressionTree(__Expr44Tree);
      }
      [DebuggerHidden]
      public IEnumerable<ParticipantRoles> __Expr44Get()
      {
        // A new two-element array with Tier2 first and Admin second is created on each call.
        return new ParticipantRoles[]{ParticipantRoles.Tier2, ParticipantRoles.Admin};
      }
      public IEnumerable<ParticipantRoles> ValueType___Expr44Get()
      {
        GetValueTypeValues();
        return this.__Expr44Get();
      }
      internal Expression __Expr45GetTree()
      {
        Expression<Func<bool>> __Expr45Tree = () => IsIgnoreEmailSendErrors;
        return RewriteExpressionTree(__Expr45Tree);
      }
      [DebuggerHidden]
      public bool __Expr45Get()
      {
        return IsIgnoreEmailSendErrors;
      }
      public bool ValueType___Expr45Get()
      {
        GetValueTypeValues();
        return this.__Expr45Get();
      }
      internal Expression __Expr46GetTree()
      {
        // Always holds two elements in order, Tier1ApprovalTier then Tier2ApprovalTier. A null
        // Tier2ApprovalTier stays as a null entry rather than being dropped, so whoever reads the
        // sequence sees it.
        Expression<Func<IEnumerable<string>>> __Expr46Tree = () => new string[]{Tier1ApprovalTier, Tier2ApprovalTier};
        return RewriteExpressionTree(__Expr46Tree);
      }
      [DebuggerHidden]
      public IEnumerable<string> __Expr46Get()
      {
        return new string[]{Tier1ApprovalTier, Tier2ApprovalTier};
      }
      public IEnumerable<string> ValueType___Expr46Get()
      {
        GetValueTypeValues();
        return this.__Expr46Get();
      }
      internal Expression __Expr48GetTree()
      {
        Expression<Func<long>> __Expr48Tree = () => DeploymentRequestId;
        return RewriteExpressionTree(__Expr48Tree);
      }
      [DebuggerHidden]
      public long __Expr48Get()
      {
        return DeploymentRequestId;
      }
      public long ValueType___Expr48Get()
      {
        GetValueTypeValues();
        return this.__Expr48Get();
      }
      internal Expression __Expr49GetTree()
      {
        // True only when ActiveDeploymentsCount is exactly zero; a count of 1, or any other value,
        // gives false.
        Expression<Func<bool>> __Expr49Tree = () => ActiveDeploymentsCount == 0;
        return RewriteExpressionTree(__Expr49Tree);
      }
      [DebuggerHidden]
      public bool __Expr49Get()
      {
        return ActiveDeploymentsCount == 0;
      }
      public bool ValueType___Expr49Get()
      {
        GetValueTypeValues();
        return this.__Expr49Get();
      }
      internal Expression __Expr50GetTree()
      {
        // A fixed interval of 30 seconds (30,000 milliseconds), built fresh on each evaluation but
        // always equal.
        Expression<Func<TimeSpan>> __Expr50Tree = () => TimeSpan.FromSeconds(30.0);
        return RewriteExpressionTree(__Expr50Tree);
      }
      [DebuggerHidden]
      public TimeSpan __Expr50Get()
      {
        return TimeSpan.FromSeconds(30.0);
      }
      public TimeSpan ValueType___Expr50Get()
      {
        GetValueTypeValues();
        return this.__Expr50Get();
      }
      internal Expression __Expr52GetTree()
      {
        Expression<Func<long>> __Expr52Tree = () => DeploymentRequestId;
        return RewriteExpressionTree(__Expr52Tree);
      }
      [DebuggerHidden]
      public long __Expr52Get()
      {
        return DeploymentRequestId;
      }
      public long ValueType___Expr52Get()
      {
        GetValueTypeValues();
        return this.__Expr52Get();
      }
      internal Expression __Expr53GetTree()
      {
        // Same tokens dictionary as expression 32, returned under the concrete Dictionary type.
        Expression<Func<Dictionary<string, string>>> __Expr53Tree = () => DeploymentRequestTokens;
        return RewriteExpressionTree(__Expr53Tree);
      }
      [DebuggerHidden]
      public Dictionary<string, string> __Expr53Get()
      {
        return DeploymentRequestTokens;
      }
      public Dictionary<string, string> ValueType___Expr53Get()
      {
        GetValueTypeValues();
        return this.__Expr53Get();
      }
    }
  }
}
