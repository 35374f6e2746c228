namespace SelbeLix.WAP.VConnect.Workflows.Activities
{
    using System;
    using System.Activities;
    using System.Activities.Expressions;
    using System.Activities.Validation;
    using System.Activities.XamlIntegration;
    using Trisul.Workflows.Contracts.Extensions;
    using Trisul.Workflows.Contracts.Models.RequestManagement;
    using SelbeLix.WAP.VConnect.DataContracts;
    using Trisul.Workflows.Contracts.Models.RequestForm;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using SelbeLix.WAP.VConnect.ApiClient;
    using Trisul.Workflows.Contracts;
    using Trisul.Workflows.Contracts.Configuration;
    using Trisul.Workflows.Contracts.Enums;
    using Trisul.Workflows.Contracts.Models.MessageNotification;
    using Trisul.Workflows.Models.MessageNotification;
    using System.Linq;
    using System.Dynamic;
    
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public partial class TwoTierDeploymentRequest : System.Activities.Activity, System.ComponentModel.ISupportInitialize, System.Activities.XamlIntegration.ICompiledExpressionRoot
    {

		private partial class TwoTierDeploymentRequest_TypedDataContext2 : TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext1
		{
			
			protected System.Collections.Generic.List<Trisul.Workflows.Contracts.Models.RequestManagement.PromptResponse> TierApprovalResult
			{
				get
				{
					return ((System.Collections.Generic.List<Trisul.Workflows.Contracts.Models.RequestManagement.PromptResponse>)(this.GetVariableValue(14 + this.locationsOffset)));
				}
				set
				{
					this.SetVariableValue(14 + this.locationsOffset, value);
				}
			}
			
			internal static System.Activities.XamlIntegration.CompiledDataContext[] GetCompiledDataContextCacheHelper(object dataContextActivities, System.Activities.ActivityContext activityContext, System.Activities.Activity compiledRoot, bool forImplementation, int compiledDataContextCount)
			{
				return CompiledDataContext.GetCompiledDataContextCache(dataContextActivities, activityContext, compiledRoot, forImplementation, compiledDataContextCount);
			}

			public virtual void SetLocationsOffset(int locationsOffsetValue)
			{
				this.locationsOffset = locationsOffsetValue;
				base.SetLocationsOffset(this.locationsOffset);
			}
			
			internal System.Linq.Expressions.Expression __Expr6GetTree()
			{
				System.Linq.Expressions.Expression<System.Func<long>> expressionRoot = () => this.DeploymentRequestId;
				return this.RewriteExpressionTree(expressionRoot);
			}
			
			[System.Diagnostics.DebuggerHidden()]
			public long __Expr6Get()
			{
				return this.DeploymentRequestId;
			}
			
			public long ValueType___Expr6Get()
			{
				this.GetValueTypeValues();
				return this.__Expr6Get();
			}
			
			[System.Diagnostics.DebuggerHidden()]
			public void __Expr6Set(long value)
			{
				this.DeploymentRequestId = value;
			}
			
			public void ValueType___Expr6Set(long value)
			{
				this.GetValueTypeValues();
				this.__Expr6Set(value);
				this.SetValueTypeValues();
			}
			
			internal System.Linq.Expressions.Expression __Expr7GetTree()
			{
				System.Linq.Expressions.Expression<System.Func<string>> expressionRoot = () => this.Tier1ApprovalTier;
				return this.RewriteExpressionTree(expressionRoot);
			}
			
			[System.Diagnostics.DebuggerHidden()]
			public string __Expr7Get()
			{
				return this.Tier1ApprovalTier;
			}
			
			public string ValueType___Expr7Get()
			{
				this.GetValueTypeValues();
				return this.__Expr7Get();
			}
			
			[System.Diagnostics.DebuggerHidden()]
			public void __Expr7Set(string value)
			{
				this.Tier1ApprovalTier = value;
			}
			
			public void ValueType___Expr7Set(string value)
			{
				this.GetValueTypeValues();
				this.__Expr7Set(value);
				this.SetValueTypeValues();
			}
			
			internal System.Linq.Expressions.Expression __Expr11GetTree()
			{
				System.Linq.Expressions.Expression<System.Func<System.Collections.Generic.List<Trisul.Workflows.Contracts.Models.RequestManagement.PromptResponse>>> expressionRoot = () => this.TierApprovalResult;
				return this.RewriteExpressionTree(expressionRoot);
			}
			
			[System.Diagnostics.DebuggerHidden()]
			public System.Collections.Generic.List<Trisul.Workflows.Contracts.Models.RequestManagement.PromptResponse> __Expr11Get()
			{
				return this.TierApprovalResult;
			}
			
			public System.Collections.Generic.List<Trisul.Workflows.Contracts.Models.RequestManagement.PromptResponse> ValueType___Expr11Get()
			{
				this.GetValueTypeValues();
				return this.__Expr11Get();
			}
			
			[System.Diagnostics.DebuggerHidden()]
			public void __Expr11Set(System.Collections.Generic.List<Trisul.Workflows.Contracts.Models.RequestManagement.PromptResponse> value)
			{
				this.TierApprovalResult = value;
			}
			
			public void ValueType___Expr11Set(System.Collections.Generic.List<Trisul.Workflows.Contracts.Models.RequestManagement.PromptResponse> value)
			{
				this.GetValueTypeValues();
				this.__Expr11Set(value);
				this.SetValueTypeValues();
			}
			
			internal System.Linq.Expressions.Expression __Expr15GetTree()
			{
				System.Linq.Expressions.Expression<System.Func<string>> expressionRoot = () => this.TierApprovalOutcome;
				return this.RewriteExpressionTree(expressionRoot);
			}
			
			[System.Diagnostics.DebuggerHidden()]
			public string __Expr15Get()
			{
				return this.TierApprovalOutcome;
			}
			
			public string ValueType___Expr15Get()
			{
				this.GetValueTypeValues();
				return this.__Expr15Get();
			}
			
			[System.Diagnostics.DebuggerHidden()]
			public void __Expr15Set(string value)
			{
				this.TierApprovalOutcome = value;
			}
			
			public void ValueType___Expr15Set(string value)
			{
				this.GetValueTypeValues();
				this.__Expr15Set(value);
				this.SetValueTypeValues();
			}
			
			internal System.Linq.Expressions.Expression __Expr20GetTree()
			{
				System.Linq.Expressions.Expression<System.Func<string>> expressionRoot = () => this.Tier2ApprovalTier;
				return this.RewriteExpressionTree(expressionRoot);
			}
			
			[System.Diagnostics.DebuggerHidden()]
			public string __Expr20Get()
			{
				return this.Tier2ApprovalTier;
			}
			
			public string ValueType___Expr20Get()
			{
				this.GetValueTypeValues();
				return this.__Expr20Get();
			}
			
			[System.Diagnostics.DebuggerHidden()]
			public void __Expr20Set(string value)
			{
				this.Tier2ApprovalTier = value;
			}
			
			public void ValueType___Expr20Set(string value)
			{
				this.GetValueTypeValues();
				this.__Expr20Set(value);
				this.SetValueTypeValues();
			}
			
			internal System.Linq.Expressions.Expression __Expr23GetTree()
			{
				System.Linq.Expressions.Expression<System.Func<bool>> expressionRoot = () => this.IsApproved;
				return this.RewriteExpressionTree(expressionRoot);
			}
			
			[System.Diagnostics.DebuggerHidden()]
			public bool __Expr23Get()
			{
				return this.IsApproved;
			}
			
			public bool ValueType___Expr23Get()
			{
				this.GetValueTypeValues();
				return this.__Expr23Get();
			}
			
			[System.Diagnostics.DebuggerHidden()]
			public void __Expr23Set(bool value)
			{
				this.IsApproved = value;
			}
			
			public void ValueType___Expr23Set(bool value)
			{
				this.GetValueTypeValues();
				this.__Expr23Set(value);
				this.SetValueTypeValues();
			}
			
			internal System.Linq.Expressions.Expression __Expr30GetTree()
			{
				System.Linq.Expressions.Expression<System.Func<System.Collections.Generic.Dictionary<string, string>>> expressionRoot = () => this.DeploymentRequestTokens;
				return this.RewriteExpressionTree(expressionRoot);
			}
			
			[System.Diagnostics.DebuggerHidden()]
			public System.Collections.Generic.Dictionary<string, string> __Expr30Get()
			{
				return this.DeploymentRequestTokens;
			}
			
			public System.Collections.Generic.Dictionary<string, string> ValueType___Expr30Get()
			{
				this.GetValueTypeValues();
				return this.__Expr30Get();
			}
			
			[System.Diagnostics.DebuggerHidden()]
			public void __Expr30Set(System.Collections.Generic.Dictionary<string, string> value)
			{
				this.DeploymentRequestTokens = value;
			}
			
			public void ValueType___Expr30Set(System.Collections.Generic.Dictionary<string, string> value)
			{
				this.GetValueTypeValues();
				this.__Expr30Set(value);
				this.SetValueTypeValues();
			}
			
			internal System.Linq.Expressions.Expression __Expr33GetTree()
			{
				System.Linq.Expressions.Expression<System.Func<System.Collections.Generic.Dictionary<string, string>>> expressionRoot = () => this.DeploymentRequestTokens;
				return this.RewriteExpressionTree(expressionRoot);
			}
			
			[System.Diagnostics.DebuggerHidden()]
			public System.Collections.Generic.Dictionary<string, string> __Expr33Get()
			{
				return this.DeploymentRequestTokens;
			}
			
			public System.Collections.Generic.Dictionary<string, string> ValueType___Expr33Get()
			{
				this.GetValueTypeValues();
				return this.__Expr33Get();
			}
			
			[System.Diagnostics.DebuggerHidden()]
			public void __Expr33Set(System.Collections.Generic.Dictionary<string, string> value)
			{
				this.DeploymentRequestTokens = value;
			}
			
			public void ValueType___Expr33Set(System.Collections.Generic.Dictionary<string, string> value)
			{
				this.GetValueTypeValues();
				this.__Expr33Set(value);
				this.SetValueTypeValues();
			}
			
			internal System.Linq.Expressions.Expression __Expr41GetTree()
			{
				System.Linq.Expressions.Expression<System.Func<System.Collections.Generic.Dictionary<string, string>>> expressionRoot = () => this.DeploymentRequestTokens;
				return this.RewriteExpressionTree(expressionRoot);
			}
			
			[System.Diagnostics.DebuggerHidden()]
			public System.Collections.Generic.Dictionary<string, string> __Expr41Get()
			{
				return this.DeploymentRequestTokens;
			}
			
			public System.Collections.Generic.Dictionary<string, string> ValueType___Expr41Get()
			{
				this.GetValueTypeValues();
				return this.__Expr41Get();
			}
			
			[System.Diagnostics.DebuggerHidden()]
			public void __Expr41Set(System.Collections.Generic.Dictionary<string, string> value)
			{
				this.DeploymentRequestTokens = value;
			}
			
			public void ValueType___Expr41Set(System.Collections.Generic.Dictionary<string, string> value)
			{
				this.GetValueTypeValues();
				this.__Expr41Set(value);
				this.SetValueTypeValues();
			}
			
			internal System.Linq.Expressions.Expression __Expr47GetTree()
			{
				System.Linq.Expressions.Expression<System.Func<int>> expressionRoot = () => this.ActiveDeploymentsCount;
				return this.RewriteExpressionTree(expressionRoot);
			}
			
			[System.Diagnostics.DebuggerHidden()]
			public int __Expr47Get()
			{
				return this.ActiveDeploymentsCount;
			}
			
			public int ValueType___Expr47Get()
			{
				this.GetValueTypeValues();
				return this.__Expr47Get();
			}
			
			[System.Diagnostics.DebuggerHidden()]
			public void __Expr47Set(int value)
			{
				this.ActiveDeploymentsCount = value;
			}
			
			public void ValueType___Expr47Set(int value)
			{
				this.GetValueTypeValues();
				this.__Expr47Set(value);
				this.SetValueTypeValues();
			}
			
			internal System.Linq.Expressions.Expression __Expr51GetTree()
			{
				System.Linq.Expressions.Expression<System.Func<SelbeLix.WAP.VConnect.DataContracts.DeploymentInfoOut>> expressionRoot = () => this.DeploymentInfo;
				return this.RewriteExpressionTree(expressionRoot);
			}
			
			[System.Diagnostics.DebuggerHidden()]
			public SelbeLix.WAP.VConnect.DataContracts.DeploymentInfoOut __Expr51Get()
			{
				return this.DeploymentInfo;
			}
			
			public SelbeLix.WAP.VConnect.DataContracts.DeploymentInfoOut ValueType___Expr51Get()
			{
				this.GetValueTypeValues();
				return this.__Expr51Get();
			}
			
			[System.Diagnostics.DebuggerHidden()]
			public void __Expr51Set(SelbeLix.WAP.VConnect.DataContracts.DeploymentInfoOut value)
			{
				this.DeploymentInfo = value;
			}
			
			public void ValueType___Expr51Set(SelbeLix.WAP.VConnect.DataContracts.DeploymentInfoOut value)
			{
				this.GetValueTypeValues();
				this.__Expr51Set(value);
				this.SetValueTypeValues();
			}
			
			internal System.Linq.Expressions.Expression __Expr54GetTree()
			{
				System.Linq.Expressions.Expression<System.Func<System.Collections.Generic.Dictionary<string, string>>> expressionRoot = () => this.DeploymentRequestTokens;
				return this.RewriteExpressionTree(expressionRoot);
			}
			
			[System.Diagnostics.DebuggerHidden()]
			public System.Collections.Generic.Dictionary<string, string> __Expr54Get()
			{
				return this.DeploymentRequestTokens;
			}
			
			public System.Collections.Generic.Dictionary<string, string> ValueType___Expr54Get()
			{
				this.GetValueTypeValues();
				return this.__Expr54Get();
			}
			
			[System.Diagnostics.DebuggerHidden()]
			public void __Expr54Set(System.Collections.Generic.Dictionary<string, string> value)
			{
				this.DeploymentRequestTokens = value;
			}
			
			public void ValueType___Expr54Set(System.Collections.Generic.Dictionary<string, string> value)
			{
				this.GetValueTypeValues();
				this.__Expr54Set(value);
				this.SetValueTypeValues();
			}
			
			internal System.Linq.Expressions.Expression __Expr64GetTree()
			{
				System.Linq.Expressions.Expression<System.Func<SelbeLix.WAP.VConnect.DataContracts.DeploymentInfoOut>> expressionRoot = () => this.DeploymentInfo;
				return this.RewriteExpressionTree(expressionRoot);
			}
			
			[System.Diagnostics.DebuggerHidden()]
			public SelbeLix.WAP.VConnect.DataContracts.DeploymentInfoOut __Expr64Get()
			{
				return this.DeploymentInfo;
			}
			
			public SelbeLix.WAP.VConnect.DataContracts.DeploymentInfoOut ValueType___Expr64Get()
			{
				this.GetValueTypeValues();
				return this.__Expr64Get();
			}
			
			[System.Diagnostics.DebuggerHidden()]
			public void __Expr64Set(SelbeLix.WAP.VConnect.DataContracts.DeploymentInfoOut value)
			{
				this.DeploymentInfo = value;
			}
			
			public void ValueType___Expr64Set(SelbeLix.WAP.VConnect.DataContracts.DeploymentInfoOut value)
			{
				this.GetValueTypeValues();
				this.__Expr64Set(value);
				this.SetValueTypeValues();
			}
			
			internal System.Linq.Expressions.Expression __Expr68GetTree()
			{
				System.Linq.Expressions.Expression<System.Func<System.Collections.Generic.Dictionary<string, string>>> expressionRoot = () => this.DeploymentRequestTokens;
				return this.RewriteExpressionTree(expressionRoot);
			}
			
			[System.Diagnostics.DebuggerHidden()]
			public System.Collections.Generic.Dictionary<string, string> __Expr68Get()
			{
				return this.DeploymentRequestTokens;
			}
			
			public System.Collections.Generic.Dictionary<string, string> ValueType___Expr68Get()
			{
				this.GetValueTypeValues();
				return this.__Expr68Get();
			}
			
			[System.Diagnostics.DebuggerHidden()]
			public void __Expr68Set(System.Collections.Generic.Dictionary<string, string> value)
			{
				this.DeploymentRequestTokens = value;
			}
			
			public void ValueType___Expr68Set(System.Collections.Generic.Dictionary<string, string> value)
			{
				this.GetValueTypeValues();
				this.__Expr68Set(value);
				this.SetValueTypeValues();
			}
			
			internal System.Linq.Expressions.Expression __Expr77GetTree()
			{
				System.Linq.Expressions.Expression<System.Func<System.Collections.Generic.List<Trisul.Workflows.Contracts.Models.RequestManagement.PromptResponse>>> expressionRoot = () => this.TierApprovalResult;
				return this.RewriteExpressionTree(expressionRoot);
			}
			
			[System.Diagnostics.DebuggerHidden()]
			public System.Collections.Generic.List<Trisul.Workflows.Contracts.Models.RequestManagement.PromptResponse> __Expr77Get()
			{
				return this.TierApprovalResult;
			}
			
			public System.Collections.Generic.List<Trisul.Workflows.Contracts.Models.RequestManagement.PromptResponse> ValueType___Expr77Get()
			{
				this.GetValueTypeValues();
				return this.__Expr77Get();
			}
			
			[System.Diagnostics.DebuggerHidden()]
			public void __Expr77Set(System.Collections.Generic.List<Trisul.Workflows.Contracts.Models.RequestManagement.PromptResponse> value)
			{
				this.TierApprovalResult = value;
			}
			
			public void ValueType___Expr77Set(System.Collections.Generic.List<Trisul.Workflows.Contracts.Models.RequestManagement.PromptResponse> value)
			{
				this.GetValueTypeValues();
				this.__Expr77Set(value);
				this.SetValueTypeValues();
			}
			
			internal System.Linq.Expressions.Expression __Expr81GetTree()
			{
				System.Linq.Expressions.Expression<System.Func<string>> expressionRoot = () => this.TierApprovalOutcome;
				return this.RewriteExpressionTree(expressionRoot);
			}
			
			[System.Diagnostics.DebuggerHidden()]
			public string __Expr81Get()
			{
				return this.TierApprovalOutcome;
			}
			
			public string ValueType___Expr81Get()
			{
				this.GetValueTypeValues();
				return this.__Expr81Get();
			}
			
			[System.Diagnostics.DebuggerHidden()]
			public void __Expr81Set(string value)
			{
				this.TierApprovalOutcome = value;
			}
			
			public void ValueType___Expr81Set(string value)
			{
				this.GetValueTypeValues();
				this.__Expr81Set(value);
				this.SetValueTypeValues();
			}
			
			internal System.Linq.Expressions.Expression __Expr84GetTree()
			{
				System.Linq.Expressions.Expression<System.Func<bool>> expressionRoot = () => this.IsApproved;
				return this.RewriteExpressionTree(expressionRoot);
			}
			
			[System.Diagnostics.DebuggerHidden()]
			public bool __Expr84Get()
			{
				return this.IsApproved;
			}
			
			public bool ValueType___Expr84Get()
			{
				this.GetValueTypeValues();
				return this.__Expr84Get();
			}
			
			[System.Diagnostics.DebuggerHidden()]
			public void __Expr84Set(bool value)
			{
				this.IsApproved = value;
			}
			
			public void ValueType___Expr84Set(bool value)
			{
				this.GetValueTypeValues();
				this.__Expr84Set(value);
				this.SetValueTypeValues();
			}
			
			protected override void GetValueTypeValues()
			{
				this.IsApproved = ((bool)(this.GetVariableValue(5 + this.locationsOffset)));
				this.DeploymentRequestId = ((long)(this.GetVariableValue(10 + this.locationsOffset)));
				this.IsIgnoreEmailSendErrors = ((bool)(this.GetVariableValue(13 + this.locationsOffset)));
				this.ActiveDeploymentsCount = ((int)(this.GetVariableValue(15 + this.locationsOffset)));
				base.GetValueTypeValues();
			}
			
			protected override void SetValueTypeValues()
			{
				this.SetVariableValue(5 + this.locationsOffset, this.IsApproved);
				this.SetVariableValue(10 + this.locationsOffset, this.DeploymentRequestId);
				this.SetVariableValue(13 + this.locationsOffset, this.IsIgnoreEmailSendErrors);
				this.SetVariableValue(15 + this.locationsOffset, this.ActiveDeploymentsCount);
				base.SetValueTypeValues();
			}
			
			public static bool Validate(System.Collections.Generic.IList<System.Activities.LocationReference> locationReferences, bool validateLocationCount, int offset)
			{
				if ((validateLocationCount && (locationReferences.Count < 16)))
				{
					return false;
				}
				if (validateLocationCount)
				{
					offset = (locationReferences.Count - 16);
				}
				expectedLocationsCount = 16;
				if (((locationReferences[(offset + 1)].Name != "AssignedDepartment") || (locationReferences[(offset + 1)].Type != typeof(string))))
				{
					return false;
				}
				if (((locationReferences[(offset + 2)].Name != "PossibleTier1ApprovalOutcomes") || (locationReferences[(offset + 2)].Type != typeof(System.Collections.Generic.List<string>))))
				{
					return false;
				}
				if (((locationReferences[(offset + 3)].Name != "PossibleTier2ApprovalOutcomes") || (locationReferences[(offset + 3)].Type != typeof(System.Collections.Generic.List<string>))))
				{
					return false;
				}
				if (((locationReferences[(offset + 4)].Name != "TierApprovalOutcome") || (locationReferences[(offset + 4)].Type != typeof(string))))
				{
					return false;
				}
				if (((locationReferences[(offset + 6)].Name != "RequestedUserInfo") || (locationReferences[(offset + 6)].Type != typeof(Trisul.Workflows.Contracts.Models.RequestManagement.User))))
				{
					return false;
				}
				if (((locationReferences[(offset + 7)].Name != "BudgetFieldData") || (locationReferences[(offset + 7)].Type != typeof(Trisul.Workflows.Contracts.Models.RequestForm.RequestFormFieldData))))
				{
					return false;
				}
				if (((locationReferences[(offset + 8)].Name != "Tier1ApprovalTier") || (locationReferences[(offset + 8)].Type != typeof(string))))
				{
					return false;
				}
				if (((locationReferences[(offset + 9)].Name != "Tier2ApprovalTier") || (locationReferences[(offset + 9)].Type != typeof(string))))
				{
					return false;
				}
				if (((locationReferences[(offset + 11)].Name != "DeploymentInfo") || (locationReferences[(offset + 11)].Type != typeof(SelbeLix.WAP.VConnect.DataContracts.DeploymentInfoOut))))
				{
					return false;
				}
				if (((locationReferences[(offset + 12)].Name != "DeploymentRequestTokens") || (locationReferences[(offset + 12)].Type != typeof(System.Collections.Generic.Dictionary<string, string>))))
				{
					return false;
				}
				if (((locationReferences[(offset + 14)].Name != "TierApprovalResult") || (locationReferences[(offset + 14)].Type != typeof(System.Collections.Generic.List<Trisul.Workflows.Contracts.Models.RequestManagement.PromptResponse>))))
				{
					return false;
				}
				if (((locationReferences[(offset + 5)].Name != "IsApproved") || (locationReferences[(offset + 5)].Type != typeof(bool))))
				{
					return false;
				}
				if (((locationReferences[(offset + 10)].Name != "DeploymentRequestId") || (locationReferences[(offset + 10)].Type != typeof(long))))
				{
					return false;
				}
				if (((locationReferences[(offset + 13)].Name != "IsIgnoreEmailSendErrors") || (locationReferences[(offset + 13)].Type != typeof(bool))))
				{
					return false;
				}
				if (((locationReferences[(offset + 15)].Name != "ActiveDeploymentsCount") || (locationReferences[(offset + 15)].Type != typeof(int))))
				{
					return false;
				}
				return TwoTierDeploymentRequest_TypedDataContext1.Validate(locationReferences, false, offset);
			}
		}
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Activities", "4.0.0.0")]
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private partial class TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly : TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext1_ForReadOnly
        {
            
            private int locationsOffset;
            
            private static int expectedLocationsCount;
            
            protected bool IsApproved;
            
            protected long DeploymentRequestId;
            
            protected bool IsIgnoreEmailSendErrors;
            
            protected int ActiveDeploymentsCount;
            
            public TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(System.Collections.Generic.IList<System.Activities.LocationReference> locations, System.Activities.ActivityContext activityContext, bool computelocationsOffset) : 
                    base(locations, activityContext, false)
            {
                if (computelocationsOffset)
                {
                    this.SetLocationsOffset((locations.Count - expectedLocationsCount));
                }
            }
            
            public TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(System.Collections.Generic.IList<System.Activities.Location> locations, bool computelocationsOffset) : 
                    base(locations, false)
            {
                if (computelocationsOffset)
                {
                    this.SetLocationsOffset((locations.Count - expectedLocationsCount));
                }
            }
            
            public TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(System.Collections.Generic.IList<System.Activities.LocationReference> locationReferences) : 
                    base(locationReferences)
            {
            }
            
            protected string AssignedDepartment
            {
                get
                {
                    return ((string)(this.GetVariableValue(1 + this.locationsOffset)));
                }
            }
            
            protected System.Collections.Generic.List<string> PossibleTier1ApprovalOutcomes
            {
                get
                {
                    return ((System.Collections.Generic.List<string>)(this.GetVariableValue(2 + this.locationsOffset)));
                }
            }
            
            protected System.Collections.Generic.List<string> PossibleTier2ApprovalOutcomes
            {
                get
                {
                    return ((System.Collections.Generic.List<string>)(this.GetVariableValue(3 + this.locationsOffset)));
                }
            }
            
            protected string TierApprovalOutcome
            {
                get
                {
                    return ((string)(this.GetVariableValue(4 + this.locationsOffset)));
                }
            }
            
            protected Trisul.Workflows.Contracts.Models.RequestManagement.User RequestedUserInfo
            {
                get
                {
                    return ((Trisul.Workflows.Contracts.Models.RequestManagement.User)(this.GetVariableValue(6 + this.locationsOffset)));
                }
            }
            
            protected Trisul.Workflows.Contracts.Models.RequestForm.RequestFormFieldData BudgetFieldData
            {
                get
                {
                    return ((Trisul.Workflows.Contracts.Models.RequestForm.RequestFormFieldData)(this.GetVariableValue(7 + this.locationsOffset)));
                }
            }
            
            protected string Tier1ApprovalTier
            {
                get
                {
                    return ((string)(this.GetVariableValue(8 + this.locationsOffset)));
                }
            }
            
            protected string Tier2ApprovalTier
            {
                get
                {
                    return ((string)(this.GetVariableValue(9 + this.locationsOffset)));
                }
            }
            
            protected SelbeLix.WAP.VConnect.DataContracts.DeploymentInfoOut DeploymentInfo
            {
                get
                {
                    return ((SelbeLix.WAP.VConnect.DataContracts.DeploymentInfoOut)(this.GetVariableValue(11 + this.locationsOffset)));
                }
            }
            
            protected System.Collections.Generic.Dictionary<string, string> DeploymentRequestTokens
            {
                get
                {
                    return ((System.Collections.Generic.Dictionary<string, string>)(this.GetVariableValue(12 + this.locationsOffset)));
                }
            }
            
            protected System.Collections.Generic.List<Trisul.Workflows.Contracts.Models.RequestManagement.PromptResponse> TierApprovalResult
            {
                get
                {
                    return ((System.Collections.Generic.List<Trisul.Workflows.Contracts.Models.RequestManagement.PromptResponse>)(this.GetVariableValue(14 + this.locationsOffset)));
                }
            }
            
            internal static System.Activities.XamlIntegration.CompiledDataContext[] GetCompiledDataContextCacheHelper(object dataContextActivities, System.Activities.ActivityContext activityContext, System.Activities.Activity compiledRoot, bool forImplementation, int compiledDataContextCount)
            {
                return CompiledDataContext.GetCompiledDataContextCache(dataContextActivities, activityContext, compiledRoot, forImplementation, compiledDataContextCount);
            }

            public virtual void SetLocationsOffset(int locationsOffsetValue)
            {
                this.locationsOffset = locationsOffsetValue;
                base.SetLocationsOffset(this.locationsOffset);
            }
            
            internal System.Linq.Expressions.Expression __Expr0GetTree()
            {
                System.Linq.Expressions.Expression<System.Func<System.Collections.Generic.List<string>>> expressionRoot = () => new System.Collections.Generic.List<string>(new string[] {
                        "Approve",
                        "Reject"});
                return this.RewriteExpressionTree(expressionRoot);
            }
            
            [System.Diagnostics.DebuggerHidden()]
            public System.Collections.Generic.List<string> __Expr0Get()
            {
                return new System.Collections.Generic.List<string>(new string[] {
                            "Approve",
                            "Reject"});
            }
            
            public System.Collections.Generic.List<string> ValueType___Expr0Get()
            {
                this.GetValueTypeValues();
                return this.__Expr0Get();
            }
            
            internal System.Linq.Expressions.Expression __Expr1GetTree()
            {
                System.Linq.Expressions.Expression<System.Func<System.Collections.Generic.List<string>>> expressionRoot = () => new System.Collections.Generic.List<string>(new string[] {
                        "Approve",
                        "Reject"});
                return this.RewriteExpressionTree(expressionRoot);
            }
            
            [System.Diagnostics.DebuggerHidden()]
            public System.Collections.Generic.List<string> __Expr1Get()
            {
                return new System.Collections.Generic.List<string>(new string[] {
                            "Approve",
                            "Reject"});
            }
            
            public System.Collections.Generic.List<string> ValueType___Expr1Get()
            {
                this.GetValueTypeValues();
                return this.__Expr1Get();
            }
            
            internal System.Linq.Expressions.Expression __Expr2GetTree()
            {
                System.Linq.Expressions.Expression<System.Func<Trisul.Workflows.Contracts.Models.RequestManagement.User>> expressionRoot = () => this.RequestFormDetail.SubmittedByUser;
                return this.RewriteExpressionTree(expressionRoot);
            }
            
            [System.Diagnostics.DebuggerHidden()]
            public Trisul.Workflows.Contracts.Models.RequestManagement.User __Expr2Get()
            {
                return this.RequestFormDetail.SubmittedByUser;
            }
            
            public Trisul.Workflows.Contracts.Models.RequestManagement.User ValueType___Expr2Get()
            {
                this.GetValueTypeValues();
                return this.__Expr2Get();
            }
            
            internal System.Linq.Expressions.Expression __Expr3GetTree()
            {
                System.Linq.Expressions.Expression<System.Func<System.Collections.Generic.Dictionary<string, string>>> expressionRoot = System.Linq.Expressions.Expression.Lambda<System.Func<System.Collections.Generic.Dictionary<string, string>>>(System.Linq.Expressions.Expression.New(typeof(System.Collections.Generic.Dictionary<string, string>)));
                return this.RewriteExpressionTree(expressionRoot);
            }
            
            [System.Diagnostics.DebuggerHidden()]
            public System.Collections.Generic.Dictionary<string, string> __Expr3Get()
            {
                return new System.Collections.Generic.Dictionary<string, string>();
            }
            
            public System.Collections.Generic.Dictionary<string, string> ValueType___Expr3Get()
            {
                this.GetValueTypeValues();
                return this.__Expr3Get();
            }
            
            internal System.Linq.Expressions.Expression __Expr4GetTree()
            {
                System.Linq.Expressions.Expression<System.Func<Trisul.Workflows.Contracts.Models.RequestForm.SubmittedRequestFormDetails>> expressionRoot = () => this.RequestFormDetail;
                return this.RewriteExpressionTree(expressionRoot);
            }
            
            [System.Diagnostics.DebuggerHidden()]
            public Trisul.Workflows.Contracts.Models.RequestForm.SubmittedRequestFormDetails __Expr4Get()
            {
                return this.RequestFormDetail;
            }
            
            public Trisul.Workflows.Contracts.Models.RequestForm.SubmittedRequestFormDetails ValueType___Expr4Get()
            {
                this.GetValueTypeValues();
                return this.__Expr4Get();
            }
        }
    }
}
