/*
 * Turns a workflow's generic approval tier into an organisation-specific tier name by prefixing it
 * with a unit of the submitting user. The selection strategy is a delegate. It is either supplied
 * directly or picked by name from this class's static methods through the enum. GetApprovalTier
 * returns the unchanged tier if the delegate returns null.
 */
using System;
using Trisul.Workflows.Contracts.Models.RequestForm;
using Trisul.Workflows.Contracts.Providers;

namespace SelbeLix.WAP.VConnect.Workflows.Activities.Providers
{
    public enum ApprovalTierMapProviderEnum
    {
        TierSelectOnBusinessUnitDelegate,
        TierSelectOnDepartmentDelegate
    }

    public delegate string ApprovalTierSelectDelegate(SubmittedRequestFormDetails requestFormDetails, string tier);

    public class ApprovalTierMapProvider : IExtensionProvider
    {
        private readonly ApprovalTierSelectDelegate _tierSelectDelegate;

        public const string TierSeperator = "-";

        public ApprovalTierMapProvider(ApprovalTierSelectDelegate tierSelectDelegate)
        {
            _tierSelectDelegate = tierSelectDelegate;
        }

        public ApprovalTierMapProvider(ApprovalTierMapProviderEnum approvalTierMapProviderEnum)
        {
            // The enum member's name must match a public static method of this class with the
            // delegate's signature, or CreateDelegate throws during construction.
            _tierSelectDelegate = (ApprovalTierSelectDelegate)Delegate.CreateDelegate(typeof(ApprovalTierSelectDelegate), this.GetType(), approvalTierMapProviderEnum.ToString());
        }

        public string GetApprovalTier(SubmittedRequestFormDetails requestFormDetails, string tier)
        {
            return _tierSelectDelegate(requestFormDetails, tier) ?? tier;
        }

        public static string TierSelectOnBusinessUnitDelegate(SubmittedRequestFormDetails requestFormDetails, string tier)
        {
            // Uses the first non-null of business unit, department and company, else "Default";
            // e.g. no business unit, department "IT" and tier "L1" give "IT-L1". A null
            // SubmittedByUser throws here.
            return $"{requestFormDetails.SubmittedByUser.BusinessUnit ?? requestFormDetails.SubmittedByUser.Department ?? requestFormDetails.SubmittedByUser.Company ?? "Default"}{TierSeperator}{tier}";
        }

        public static string TierSelectOnDepartmentDelegate(SubmittedRequestFormDetails requestFormDetails, string tier)
        {
            // Same fallback chain, with department tried before business unit.
            return $"{requestFormDetails.SubmittedByUser.Department ?? requestFormDetails.SubmittedByUser.BusinessUnit ?? requestFormDetails.SubmittedByUser.Company ?? "Default"}{TierSeperator}{tier}";
        }
    }
}
