#pragma warning disable 1591

namespace SelbeLix.WAP.VConnect.Workflows.Activities {
    
    
    public partial class TwoTierDeploymentRequest : System.Activities.Activity, System.ComponentModel.ISupportInitialize, System.Activities.XamlIntegration.ICompiledExpressionRoot {
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Activities", "4.0.0.0")]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public System.Linq.Expressions.Expression GetExpressionTreeForExpression(int expressionId, System.Collections.Generic.IList<System.Activities.LocationReference> locationReferences) {
            if ((expressionId == 0)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr0GetTree();
            }
            if ((expressionId == 1)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr1GetTree();
            }
            if ((expressionId == 2)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr2GetTree();
            }
            if ((expressionId == 3)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr3GetTree();
            }
            if ((expressionId == 4)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr4GetTree();
            }
            if ((expressionId == 5)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr5GetTree();
            }
            if ((expressionId == 6)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2(locationReferences).__Expr6GetTree();
            }
            if ((expressionId == 7)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2(locationReferences).__Expr7GetTree();
            }
            if ((expressionId == 8)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr8GetTree();
            }
            if ((expressionId == 9)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr9GetTree();
            }
            if ((expressionId == 10)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr10GetTree();
            }
            if ((expressionId == 11)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2(locationReferences).__Expr11GetTree();
            }
            if ((expressionId == 12)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr12GetTree();
            }
            if ((expressionId == 13)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr13GetTree();
            }
            if ((expressionId == 14)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr14GetTree();
            }
            if ((expressionId == 15)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2(locationReferences).__Expr15GetTree();
            }
            if ((expressionId == 16)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr16GetTree();
            }
            if ((expressionId == 17)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr17GetTree();
            }
            if ((expressionId == 18)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr18GetTree();
            }
            if ((expressionId == 19)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr19GetTree();
            }
            if ((expressionId == 20)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2(locationReferences).__Expr20GetTree();
            }
            if ((expressionId == 21)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr21GetTree();
            }
            if ((expressionId == 22)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr22GetTree();
            }
            if ((expressionId == 23)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2(locationReferences).__Expr23GetTree();
            }
            if ((expressionId == 24)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr24GetTree();
            }
            if ((expressionId == 25)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr25GetTree();
            }
            if ((expressionId == 26)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr26GetTree();
            }
            if ((expressionId == 27)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr27GetTree();
            }
            if ((expressionId == 28)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr28GetTree();
            }
            if ((expressionId == 29)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr29GetTree();
            }
            if ((expressionId == 30)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2(locationReferences).__Expr30GetTree();
            }
            if ((expressionId == 31)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr31GetTree();
            }
            if ((expressionId == 32)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr32GetTree();
            }
            if ((expressionId == 33)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2(locationReferences).__Expr33GetTree();
            }
            if ((expressionId == 34)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr34GetTree();
            }
            if ((expressionId == 35)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr35GetTree();
            }
            if ((expressionId == 36)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr36GetTree();
            }
            if ((expressionId == 37)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr37GetTree();
            }
            if ((expressionId == 38)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr38GetTree();
            }
            if ((expressionId == 39)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr39GetTree();
            }
            if ((expressionId == 40)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr40GetTree();
            }
            if ((expressionId == 41)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2(locationReferences).__Expr41GetTree();
            }
            if ((expressionId == 42)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr42GetTree();
            }
            if ((expressionId == 43)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr43GetTree();
            }
            if ((expressionId == 44)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr44GetTree();
            }
            if ((expressionId == 45)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr45GetTree();
            }
            if ((expressionId == 46)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr46GetTree();
            }
            if ((expressionId == 47)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2(locationReferences).__Expr47GetTree();
            }
            if ((expressionId == 48)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr48GetTree();
            }
            if ((expressionId == 49)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr49GetTree();
            }
            if ((expressionId == 50)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr50GetTree();
            }
            if ((expressionId == 51)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2(locationReferences).__Expr51GetTree();
            }
            if ((expressionId == 52)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr52GetTree();
            }
            if ((expressionId == 53)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr53GetTree();
            }
            if ((expressionId == 54)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2(locationReferences).__Expr54GetTree();
            }
            if ((expressionId == 55)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr55GetTree();
            }
            if ((expressionId == 56)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr56GetTree();
            }
            if ((expressionId == 57)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr57GetTree();
            }
            if ((expressionId == 58)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr58GetTree();
            }
            if ((expressionId == 59)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr59GetTree();
            }
            if ((expressionId == 60)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr60GetTree();
            }
            if ((expressionId == 61)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr61GetTree();
            }
            if ((expressionId == 62)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr62GetTree();
            }
            if ((expressionId == 63)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr63GetTree();
            }
            if ((expressionId == 64)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2(locationReferences).__Expr64GetTree();
            }
            if ((expressionId == 65)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr65GetTree();
            }
            if ((expressionId == 66)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr66GetTree();
            }
            if ((expressionId == 67)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr67GetTree();
            }
            if ((expressionId == 68)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2(locationReferences).__Expr68GetTree();
            }
            if ((expressionId == 69)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr69GetTree();
            }
            if ((expressionId == 70)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr70GetTree();
            }
            if ((expressionId == 71)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr71GetTree();
            }
            if ((expressionId == 72)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr72GetTree();
            }
            if ((expressionId == 73)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr73GetTree();
            }
            if ((expressionId == 74)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr74GetTree();
            }
            if ((expressionId == 75)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr75GetTree();
            }
            if ((expressionId == 76)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr76GetTree();
            }
            if ((expressionId == 77)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2(locationReferences).__Expr77GetTree();
            }
            if ((expressionId == 78)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr78GetTree();
            }
            if ((expressionId == 79)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr79GetTree();
            }
            if ((expressionId == 80)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr80GetTree();
            }
            if ((expressionId == 81)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2(locationReferences).__Expr81GetTree();
            }
            if ((expressionId == 82)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr82GetTree();
            }
            if ((expressionId == 83)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locationReferences).__Expr83GetTree();
            }
            if ((expressionId == 84)) {
                return new TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2(locationReferences).__Expr84GetTree();
            }
            return null;
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Activities", "4.0.0.0")]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private class TwoTierDeploymentRequest_TypedDataContext0 : System.Activities.XamlIntegration.CompiledDataContext {
            
            private int locationsOffset;
            
            private static int expectedLocationsCount;
            
            public TwoTierDeploymentRequest_TypedDataContext0(System.Collections.Generic.IList<System.Activities.LocationReference> locations, System.Activities.ActivityContext activityContext, bool computelocationsOffset) : 
                    base(locations, activityContext) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext0.expectedLocationsCount));
                }
            }
            
            public TwoTierDeploymentRequest_TypedDataContext0(System.Collections.Generic.IList<System.Activities.Location> locations, bool computelocationsOffset) : 
                    base(locations) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext0.expectedLocationsCount));
                }
            }
            
            public TwoTierDeploymentRequest_TypedDataContext0(System.Collections.Generic.IList<System.Activities.LocationReference> locationReferences) : 
                    base(locationReferences) {
            }
            
            internal static object GetDataContextActivitiesHelper(System.Activities.Activity compiledRoot, bool forImplementation) {
                return GetDataContextActivities(compiledRoot, forImplementation);
            }
            
            internal static System.Activities.XamlIntegration.CompiledDataContext[] GetCompiledDataContextCacheHelper(object dataContextActivities, System.Activities.ActivityContext activityContext, System.Activities.Activity compiledRoot, bool forImplementation, int compiledDataContextCount) {
                return GetCompiledDataContextCache(dataContextActivities, activityContext, compiledRoot, forImplementation, compiledDataContextCount);
            }
            
            public virtual void SetLocationsOffset(int locationsOffsetValue) {
                this.locationsOffset = locationsOffsetValue;
            }
            
            public static bool Validate(System.Collections.Generic.IList<System.Activities.LocationReference> locationReferences, bool validateLocationCount, int offset) {
                if ((validateLocationCount && (locationReferences.Count < 0))) {
                    return false;
                }
                TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext0.expectedLocationsCount = 0;
                return true;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Activities", "4.0.0.0")]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private class TwoTierDeploymentRequest_TypedDataContext0_ForReadOnly : System.Activities.XamlIntegration.CompiledDataContext {
            
            private int locationsOffset;
            
            private static int expectedLocationsCount;
            
            public TwoTierDeploymentRequest_TypedDataContext0_ForReadOnly(System.Collections.Generic.IList<System.Activities.LocationReference> locations, System.Activities.ActivityContext activityContext, bool computelocationsOffset) : 
                    base(locations, activityContext) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext0_ForReadOnly.expectedLocationsCount));
                }
            }
            
            public TwoTierDeploymentRequest_TypedDataContext0_ForReadOnly(System.Collections.Generic.IList<System.Activities.Location> locations, bool computelocationsOffset) : 
                    base(locations) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext0_ForReadOnly.expectedLocationsCount));
                }
            }
            
            public TwoTierDeploymentRequest_TypedDataContext0_ForReadOnly(System.Collections.Generic.IList<System.Activities.LocationReference> locationReferences) : 
                    base(locationReferences) {
            }
            
            internal static object GetDataContextActivitiesHelper(System.Activities.Activity compiledRoot, bool forImplementation) {
                return GetDataContextActivities(compiledRoot, forImplementation);
            }
            
            internal static System.Activities.XamlIntegration.CompiledDataContext[] GetCompiledDataContextCacheHelper(object dataContextActivities, System.Activities.ActivityContext activityContext, System.Activities.Activity compiledRoot, bool forImplementation, int compiledDataContextCount) {
                return GetCompiledDataContextCache(dataContextActivities, activityContext, compiledRoot, forImplementation, compiledDataContextCount);
            }
            
            public virtual void SetLocationsOffset(int locationsOffsetValue) {
                this.locationsOffset = locationsOffsetValue;
            }
            
            public static bool Validate(System.Collections.Generic.IList<System.Activities.LocationReference> locationReferences, bool validateLocationCount, int offset) {
                if ((validateLocationCount && (locationReferences.Count < 0))) {
                    return false;
                }
                TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext0_ForReadOnly.expectedLocationsCount = 0;
                return true;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Activities", "4.0.0.0")]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private class TwoTierDeploymentRequest_TypedDataContext1 : TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext0 {
            
            private int locationsOffset;
            
            private static int expectedLocationsCount;
            
#pragma warning disable 0114
            protected Trisul.Workflows.Contracts.Models.RequestForm.SubmittedRequestFormDetails RequestFormDetail {
                get => ((Trisul.Workflows.Contracts.Models.RequestForm.SubmittedRequestFormDetails)(this.GetVariableValue(locationsOffset)));
                set => this.SetVariableValue(locationsOffset, value);
            }
#pragma warning restore 0114
            
            public TwoTierDeploymentRequest_TypedDataContext1(System.Collections.Generic.IList<System.Activities.LocationReference> locations, System.Activities.ActivityContext activityContext, bool computelocationsOffset) : 
                    base(locations, activityContext, false) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext1.expectedLocationsCount));
                }
            }
            
            public TwoTierDeploymentRequest_TypedDataContext1(System.Collections.Generic.IList<System.Activities.Location> locations, bool computelocationsOffset) : 
                    base(locations, false) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext1.expectedLocationsCount));
                }
            }
            
            public TwoTierDeploymentRequest_TypedDataContext1(System.Collections.Generic.IList<System.Activities.LocationReference> locationReferences) : 
                    base(locationReferences) {
            }
            
            internal static System.Activities.XamlIntegration.CompiledDataContext[] GetCompiledDataContextCacheHelper(object dataContextActivities, System.Activities.ActivityContext activityContext, System.Activities.Activity compiledRoot, bool forImplementation, int compiledDataContextCount) {
                return GetCompiledDataContextCache(dataContextActivities, activityContext, compiledRoot, forImplementation, compiledDataContextCount);
            }
            
            public virtual void SetLocationsOffset(int locationsOffsetValue) {
                this.locationsOffset = locationsOffsetValue;
                base.SetLocationsOffset(this.locationsOffset);
            }
            
            public static bool Validate(System.Collections.Generic.IList<System.Activities.LocationReference> locationReferences, bool validateLocationCount, int offset) {
                if ((validateLocationCount && (locationReferences.Count < 1))) {
                    return false;
                }
                if (validateLocationCount) {
                    offset = (locationReferences.Count - 1);
                }
                TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext1.expectedLocationsCount = 1;
                if (((locationReferences[offset].Name != "RequestFormDetail") 
                            || (locationReferences[offset].Type != typeof(Trisul.Workflows.Contracts.Models.RequestForm.SubmittedRequestFormDetails)))) {
                    return false;
                }
                return TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext0.Validate(locationReferences, false, offset);
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Activities", "4.0.0.0")]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private class TwoTierDeploymentRequest_TypedDataContext1_ForReadOnly : TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext0_ForReadOnly {
            
            private int locationsOffset;
            
            private static int expectedLocationsCount;
            
#pragma warning disable 0114
            protected Trisul.Workflows.Contracts.Models.RequestForm.SubmittedRequestFormDetails RequestFormDetail {
                get => ((Trisul.Workflows.Contracts.Models.RequestForm.SubmittedRequestFormDetails)(this.GetVariableValue(locationsOffset)));
            }
#pragma warning restore 0114
            
            public TwoTierDeploymentRequest_TypedDataContext1_ForReadOnly(System.Collections.Generic.IList<System.Activities.LocationReference> locations, System.Activities.ActivityContext activityContext, bool computelocationsOffset) : 
                    base(locations, activityContext, false) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext1_ForReadOnly.expectedLocationsCount));
                }
            }
            
            public TwoTierDeploymentRequest_TypedDataContext1_ForReadOnly(System.Collections.Generic.IList<System.Activities.Location> locations, bool computelocationsOffset) : 
                    base(locations, false) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext1_ForReadOnly.expectedLocationsCount));
                }
            }
            
            public TwoTierDeploymentRequest_TypedDataContext1_ForReadOnly(System.Collections.Generic.IList<System.Activities.LocationReference> locationReferences) : 
                    base(locationReferences) {
            }
            
            internal static System.Activities.XamlIntegration.CompiledDataContext[] GetCompiledDataContextCacheHelper(object dataContextActivities, System.Activities.ActivityContext activityContext, System.Activities.Activity compiledRoot, bool forImplementation, int compiledDataContextCount) {
                return GetCompiledDataContextCache(dataContextActivities, activityContext, compiledRoot, forImplementation, compiledDataContextCount);
            }
            
            public virtual void SetLocationsOffset(int locationsOffsetValue) {
                this.locationsOffset = locationsOffsetValue;
                base.SetLocationsOffset(this.locationsOffset);
            }
            
            public static bool Validate(System.Collections.Generic.IList<System.Activities.LocationReference> locationReferences, bool validateLocationCount, int offset) {
                if ((validateLocationCount && (locationReferences.Count < 1))) {
                    return false;
                }
                if (validateLocationCount) {
                    offset = (locationReferences.Count - 1);
                }
                TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext1_ForReadOnly.expectedLocationsCount = 1;
                if (((locationReferences[offset].Name != "RequestFormDetail") 
                            || (locationReferences[offset].Type != typeof(Trisul.Workflows.Contracts.Models.RequestForm.SubmittedRequestFormDetails)))) {
                    return false;
                }
                return TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext0_ForReadOnly.Validate(locationReferences, false, offset);
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Activities", "4.0.0.0")]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private partial class TwoTierDeploymentRequest_TypedDataContext2 : TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext1 {
            
            private int locationsOffset;
            
            private static int expectedLocationsCount;
            
#pragma warning disable 0114
            protected string AssignedDepartment {
                get => ((string)(this.GetVariableValue((1 + this.locationsOffset))));
                set => this.SetVariableValue((1 + this.locationsOffset), value);
            }
#pragma warning restore 0114
            
#pragma warning disable 0114
            protected System.Collections.Generic.List<string> PossibleTier1ApprovalOutcomes {
                get => ((System.Collections.Generic.List<string>)(this.GetVariableValue((2 + this.locationsOffset))));
                set => this.SetVariableValue((2 + this.locationsOffset), value);
            }
#pragma warning restore 0114
            
#pragma warning disable 0114
            protected System.Collections.Generic.List<string> PossibleTier2ApprovalOutcomes {
                get => ((System.Collections.Generic.List<string>)(this.GetVariableValue((3 + this.locationsOffset))));
                set => this.SetVariableValue((3 + this.locationsOffset), value);
            }
#pragma warning restore 0114
            
#pragma warning disable 0114
            protected string TierApprovalOutcome {
                get => ((string)(this.GetVariableValue((4 + this.locationsOffset))));
                set => this.SetVariableValue((4 + this.locationsOffset), value);
            }
#pragma warning restore 0114
            
#pragma warning disable 0114
            protected bool IsApproved;
#pragma warning restore 0114
            
#pragma warning disable 0114
            protected Trisul.Workflows.Contracts.Models.RequestManagement.User RequestedUserInfo {
                get => ((Trisul.Workflows.Contracts.Models.RequestManagement.User)(this.GetVariableValue((6 + this.locationsOffset))));
                set => this.SetVariableValue((6 + this.locationsOffset), value);
            }
#pragma warning restore 0114
            
#pragma warning disable 0114
            protected Trisul.Workflows.Contracts.Models.RequestForm.RequestFormFieldData BudgetFieldData {
                get => ((Trisul.Workflows.Contracts.Models.RequestForm.RequestFormFieldData)(this.GetVariableValue((7 + this.locationsOffset))));
                set => this.SetVariableValue((7 + this.locationsOffset), value);
            }
#pragma warning restore 0114
            
#pragma warning disable 0114
            protected string Tier1ApprovalTier {
                get => ((string)(this.GetVariableValue((8 + this.locationsOffset))));
                set => this.SetVariableValue((8 + this.locationsOffset), value);
            }
#pragma warning restore 0114
            
#pragma warning disable 0114
            protected string Tier2ApprovalTier {
                get => ((string)(this.GetVariableValue((9 + this.locationsOffset))));
                set => this.SetVariableValue((9 + this.locationsOffset), value);
            }
#pragma warning restore 0114
            
#pragma warning disable 0114
            protected long DeploymentRequestId;
#pragma warning restore 0114
            
#pragma warning disable 0114
            protected SelbeLix.WAP.VConnect.DataContracts.DeploymentInfoOut DeploymentInfo {
                get => ((SelbeLix.WAP.VConnect.DataContracts.DeploymentInfoOut)(this.GetVariableValue((11 + this.locationsOffset))));
                set => this.SetVariableValue((11 + this.locationsOffset), value);
            }
#pragma warning restore 0114
            
#pragma warning disable 0114
            protected System.Collections.Generic.Dictionary<string, string> DeploymentRequestTokens {
                get => ((System.Collections.Generic.Dictionary<string, string>)(this.GetVariableValue((12 + this.locationsOffset))));
                set => this.SetVariableValue((12 + this.locationsOffset), value);
            }
#pragma warning restore 0114
            
#pragma warning disable 0114
            protected bool IsIgnoreEmailSendErrors;
#pragma warning restore 0114
            
#pragma warning disable 0114
            protected int ActiveDeploymentsCount;
#pragma warning restore 0114
            
            public TwoTierDeploymentRequest_TypedDataContext2(System.Collections.Generic.IList<System.Activities.LocationReference> locations, System.Activities.ActivityContext activityContext, bool computelocationsOffset) : 
                    base(locations, activityContext, false) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2.expectedLocationsCount));
                }
            }
            
            public TwoTierDeploymentRequest_TypedDataContext2(System.Collections.Generic.IList<System.Activities.Location> locations, bool computelocationsOffset) : 
                    base(locations, false) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - TwoTierDeploymentRequest.TwoTierDeploymentRequest_TypedDataContext2.expectedLocationsCount));
                }
            }
            
            public TwoTierDeploymentRequest_TypedDataContext2(System.Collections.Generic.IList<System.Activities.LocationReference> locationReferences) : 
                    base(locationReferences) {
            }
        }
    }
}

#pragma warning restore 1591
