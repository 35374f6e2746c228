#pragma warning disable 1591

namespace SelbeLix.WAP.VConnect.Workflows.Activities {
    using System;
    using System.Collections.Generic;
    using System.Runtime;
    using System.Activities;
    using System.Activities.Expressions;
    using System.Activities.Validation;
    using System.Activities.XamlIntegration;
    using System.Windows.Markup;
    using System.Linq;
    using System.Diagnostics;
    using System.CodeDom.Compiler;
    using System.Xml;
    using System.Xaml;
    using System.ComponentModel;
    using System.Reflection;
    
    
    [System.Runtime.InteropServices.ComVisible(false)]
    public class SimpleVmPowerOpWorkflow : System.Activities.Activity, System.ComponentModel.ISupportInitialize, System.Activities.XamlIntegration.ICompiledExpressionRoot {
        
        private bool _contentLoaded;
        
        private InArgument<Trisul.Workflows.Contracts.Models.RequestForm.SubmittedRequestFormDetails> _RequestFormDetail;
        
        private OutArgument<SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM.VMOperationResultOut> _VmOperationResult;
        
        private System.Activities.Activity rootActivity;
        
        private object dataContextActivities;
        
        private void BeforeInitializeComponent(ref bool isInitialized) {
            if (isInitialized) {
                return;
            }
            ActivityXamlServices.InitializeComponent(typeof(SimpleVmPowerOpWorkflow), this); // Requires XAML file name to match generated partial class name, including case.
            isInitialized = true;
        }
        
        private bool forImplementation = true;
        
        [GeneratedCode("XamlBuildTask", "15.0.0.0")]
        public SimpleVmPowerOpWorkflow() {
            this.InitializeComponent();
        }
        
        public InArgument<Trisul.Workflows.Contracts.Models.RequestForm.SubmittedRequestFormDetails> RequestFormDetail {
            get {
                return this._RequestFormDetail;
            }
            set {
                this._RequestFormDetail = value;
            }
        }
        
        public OutArgument<SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM.VMOperationResultOut> VmOperationResult {
            get {
                return this._VmOperationResult;
            }
            set {
                this._VmOperationResult = value;
            }
        }
        
        /// <summary>
        /// Calls XamlReader to construct the rest of this activity
        /// </summary>
        [DebuggerNonUserCode()]
        [GeneratedCode("XamlBuildTask", "15.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            bool isInitialized = false;
            this.BeforeInitializeComponent(ref isInitialized);
            if (isInitialized) {
                return;
            }
            string resourceName = this.FindResource();
            System.IO.Stream initializeXaml = typeof(SimpleVmPowerOpWorkflow).Assembly.GetManifestResourceStream(resourceName);
            System.Xml.XmlReader xmlReader = null;
            System.Xaml.XamlReader reader = null;
            System.Xaml.XamlObjectWriter objectWriter = null;
            try {
                System.Xaml.XamlSchemaContext schemaContext = XamlStaticHelperNamespace._XamlStaticHelper.SchemaContext;
                xmlReader = System.Xml.XmlReader.Create(initializeXaml);
                System.Xaml.XamlXmlReaderSettings readerSettings = new System.Xaml.XamlXmlReaderSettings();
                readerSettings.LocalAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                readerSettings.AllowProtectedMembersOnRoot = true;
                reader = new System.Xaml.XamlXmlReader(xmlReader, schemaContext, readerSettings);
                System.Xaml.XamlObjectWriterSettings writerSettings = new System.Xaml.XamlObjectWriterSettings();
                writerSettings.RootObjectInstance = this;
                writerSettings.AccessLevel = System.Xaml.Permissions.XamlAccessLevel.PrivateAccessTo(typeof(SimpleVmPowerOpWorkflow));
                objectWriter = new System.Xaml.XamlObjectWriter(schemaContext, writerSettings);
                System.Xaml.XamlServices.Transform(reader, objectWriter);
            }
            finally {
                if ((xmlReader != null)) {
                    ((System.IDisposable)(xmlReader)).Dispose();
                }
                if ((reader != null)) {
                    ((System.IDisposable)(reader)).Dispose();
                }
                if ((objectWriter != null)) {
                    ((System.IDisposable)(objectWriter)).Dispose();
                }
            }
        }
        
        [GeneratedCode("XamlBuildTask", "15.0.0.0")]
        private string FindResource() {
            foreach (string res in typeof(SimpleVmPowerOpWorkflow).Assembly.GetManifestResourceNames()) {
                if ((res.Contains(".SimpleVmPowerOpWorkflow.g.xaml") 
                            || res.Equals("SimpleVmPowerOpWorkflow.g.xaml"))) {
                    return res;
                }
            }
            throw new System.InvalidOperationException("Resource not found.");
        }
        
        [GeneratedCode("XamlBuildTask", "15.0.0.0")]
        void ISupportInitialize.BeginInit() {
        }
        
        [GeneratedCode("XamlBuildTask", "15.0.0.0")]
        void ISupportInitialize.EndInit() {
            this.InitializeComponent();
        }
        
        [GeneratedCode("System.Activities", "4.0.0.0"), 
        EditorBrowsableAttribute(EditorBrowsableState.Never), 
        BrowsableAttribute(false)]
        public string GetLanguage() {
            return "C#";
        }
        
        [GeneratedCode("System.Activities", "4.0.0.0"), 
        EditorBrowsableAttribute(EditorBrowsableState.Never), 
        BrowsableAttribute(false)]
        public object InvokeExpression(int expressionId, IList<LocationReference> locations, System.Activities.ActivityContext activityContext) {
            if ((this.rootActivity == null)) {
                this.rootActivity = this;
            }
            if ((this.dataContextActivities == null)) {
                this.dataContextActivities = 
                        SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext0_ForReadOnly.GetDataContextActivitiesHelper(this.rootActivity, this.forImplementation);
            }
            if ((expressionId == 0)) {
                CompiledDataContext[] temp = 
                        SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly.GetCompiledDataContextCacheHelper(this.dataContextActivities, activityContext, this.rootActivity, this.forImplementation, 2);
                if ((temp[0] == null)) {
                    temp[0] = 
                            new SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly(locations, activityContext, true);
                }
                return ((SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly)(temp[0])).ValueType___Expr0Get();
            }
            if ((expressionId == 1)) {
                CompiledDataContext[] temp0 = 
                        SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly.GetCompiledDataContextCacheHelper(this.dataContextActivities, activityContext, this.rootActivity, this.forImplementation, 2);
                if ((temp0[0] == null)) {
                    temp0[0] = 
                            new SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly(locations, activityContext, true);
                }
                return ((SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly)(temp0[0])).ValueType___Expr1Get();
            }
            if ((expressionId == 2)) {
                CompiledDataContext[] temp1 = 
                        SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1.GetCompiledDataContextCacheHelper(this.dataContextActivities, activityContext, this.rootActivity, this.forImplementation, 2);
                if ((temp1[1] == null)) {
                    temp1[1] = 
                            new SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1(locations, activityContext, true);
                }
                SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1 locationAccessHelper = ((SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1)(temp1[1]));
                return locationAccessHelper.GetLocation<SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM.VMOperationResultOut>(new System.Func<SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM.VMOperationResultOut>(locationAccessHelper.ValueType___Expr2Get), new System.Action<SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM.VMOperationResultOut>(locationAccessHelper.ValueType___Expr2Set), expressionId, this.rootActivity, activityContext);
            }
            if ((expressionId == 3)) {
                CompiledDataContext[] temp2 = 
                        SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly.GetCompiledDataContextCacheHelper(this.dataContextActivities, activityContext, this.rootActivity, this.forImplementation, 2);
                if ((temp2[0] == null)) {
                    temp2[0] = 
                            new SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly(locations, activityContext, true);
                }
                return ((SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly)(temp2[0])).ValueType___Expr3Get();
            }
            if ((expressionId == 4)) {
                CompiledDataContext[] temp3 = 
                        SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly.GetCompiledDataContextCacheHelper(this.dataContextActivities, activityContext, this.rootActivity, this.forImplementation, 2);
                if ((temp3[0] == null)) {
                    temp3[0] = 
                            new SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly(locations, activityContext, true);
                }
                return ((SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly)(temp3[0])).ValueType___Expr4Get();
            }
            if ((expressionId == 5)) {
                CompiledDataContext[] temp4 = 
                        SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly.GetCompiledDataContextCacheHelper(this.dataContextActivities, activityContext, this.rootActivity, this.forImplementation, 2);
                if ((temp4[0] == null)) {
                    temp4[0] = 
                            new SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly(locations, activityContext, true);
                }
                return ((SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly)(temp4[0])).ValueType___Expr5Get();
            }
            return null;
        }
        
        [GeneratedCode("System.Activities", "4.0.0.0"), 
        EditorBrowsableAttribute(EditorBrowsableState.Never), 
        BrowsableAttribute(false)]
        public object InvokeExpression(int expressionId, IList<Location> locations) {
            if ((this.rootActivity == null)) {
                this.rootActivity = this;
            }
            if ((expressionId == 0)) {
                SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly TypedDataContext1_ForReadOnly = new SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly(locations, true);
                return TypedDataContext1_ForReadOnly.ValueType___Expr0Get();
            }
            if ((expressionId == 1)) {
                SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly TypedDataContext1_ForReadOnly0 = new SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly(locations, true);
                return TypedDataContext1_ForReadOnly0.ValueType___Expr1Get();
            }
            if ((expressionId == 2)) {
                SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1 TypedDataContext1 = new SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1(locations, true);
                return TypedDataContext1.GetLocation<SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM.VMOperationResultOut>(new System.Func<SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM.VMOperationResultOut>(TypedDataContext1.ValueType___Expr2Get), new System.Action<SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM.VMOperationResultOut>(TypedDataContext1.ValueType___Expr2Set));
            }
            if ((expressionId == 3)) {
                SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly TypedDataContext1_ForReadOnly1 = new SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly(locations, true);
                return TypedDataContext1_ForReadOnly1.ValueType___Expr3Get();
            }
            if ((expressionId == 4)) {
                SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly TypedDataContext1_ForReadOnly2 = new SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly(locations, true);
                return TypedDataContext1_ForReadOnly2.ValueType___Expr4Get();
            }
            if ((expressionId == 5)) {
                SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly TypedDataContext1_ForReadOnly3 = new SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly(locations, true);
                return TypedDataContext1_ForReadOnly3.ValueType___Expr5Get();
            }
            return null;
        }
        
        [GeneratedCode("System.Activities", "4.0.0.0"), 
        EditorBrowsableAttribute(EditorBrowsableState.Never), 
        BrowsableAttribute(false)]
        public bool CanExecuteExpression(string expressionText, bool isReference, IList<LocationReference> locations, out int expressionId) {
            if ((((isReference == false) 
                        && ((expressionText == "RequestFormDetail") 
                        && (SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly.Validate(locations, true, 0) == true)))
                        && (true == true))) {
                expressionId = 0;
                return true;
            }
            if ((((isReference == false) 
                        && ((expressionText == "RequestFormDetail.Fields.First(f => f.Name.Equals(\"SubscriptionId\", StringComparison.OrdinalIgnoreCase)).ReadAsString()") 
                        && (SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly.Validate(locations, true, 0) == true)))
                        && (true == true))) {
                expressionId = 1;
                return true;
            }
            if ((((isReference == true) 
                        && ((expressionText == "VmOperationResult") 
                        && (SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1.Validate(locations, true, 0) == true)))
                        && (true == true))) {
                expressionId = 2;
                return true;
            }
            if ((((isReference == false) 
                        && ((expressionText == "RequestFormDetail.Fields.First(f=>f.Name.Equals(\"Operation\",StringComparison.OrdinalIgnoreCase)).ReadAsString()") 
                        && (SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly.Validate(locations, true, 0) == true)))
                        && (true == true))) {
                expressionId = 3;
                return true;
            }
            if ((((isReference == false) 
                        && ((expressionText == "RequestFormDetail.Fields.First(f => f.Name.Equals(\"VmConfigId\",StringComparison.OrdinalIgnoreCase)).ReadAsNumber()") 
                        && (SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly.Validate(locations, true, 0) == true)))
                        && (true == true))) {
                expressionId = 4;
                return true;
            }
            if ((((isReference == false) 
                        && ((expressionText == "RequestFormDetail.Id") 
                        && (SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly.Validate(locations, true, 0) == true)))
                        && (true == true))) {
                expressionId = 5;
                return true;
            }
            expressionId = -1;
            return false;
        }
        
        [GeneratedCode("System.Activities", "4.0.0.0"), 
        EditorBrowsableAttribute(EditorBrowsableState.Never), 
        BrowsableAttribute(false)]
        public IList<string> GetRequiredLocations(int expressionId) {
            return null;
        }
        
        [GeneratedCode("System.Activities", "4.0.0.0"), 
        EditorBrowsableAttribute(EditorBrowsableState.Never), 
        BrowsableAttribute(false)]
        public System.Linq.Expressions.Expression GetExpressionTreeForExpression(int expressionId, IList<LocationReference> locationReferences) {
            if ((expressionId == 0)) {
                SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly TypedDataContext1_ForReadOnly = new SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly(locationReferences);
                return TypedDataContext1_ForReadOnly.__Expr0GetTree();
            }
            if ((expressionId == 1)) {
                SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly TypedDataContext1_ForReadOnly0 = new SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly(locationReferences);
                return TypedDataContext1_ForReadOnly0.__Expr1GetTree();
            }
            if ((expressionId == 2)) {
                SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1 TypedDataContext1 = new SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1(locationReferences);
                return TypedDataContext1.__Expr2GetTree();
            }
            if ((expressionId == 3)) {
                SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly TypedDataContext1_ForReadOnly1 = new SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly(locationReferences);
                return TypedDataContext1_ForReadOnly1.__Expr3GetTree();
            }
            if ((expressionId == 4)) {
                SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly TypedDataContext1_ForReadOnly2 = new SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly(locationReferences);
                return TypedDataContext1_ForReadOnly2.__Expr4GetTree();
            }
            if ((expressionId == 5)) {
                SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly TypedDataContext1_ForReadOnly3 = new SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly(locationReferences);
                return TypedDataContext1_ForReadOnly3.__Expr5GetTree();
            }
            return null;
        }
        
        [GeneratedCode("System.Activities", "4.0.0.0"), 
        EditorBrowsableAttribute(EditorBrowsableState.Never), 
        BrowsableAttribute(false)]
        private class SimpleVmPowerOpWorkflow_TypedDataContext0 : CompiledDataContext {
            
            private int locationsOffset;
            
            private static int expectedLocationsCount;
            
            public SimpleVmPowerOpWorkflow_TypedDataContext0(IList<LocationReference> locations, System.Activities.ActivityContext activityContext, bool computelocationsOffset) : 
                    base(locations, activityContext) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext0.expectedLocationsCount));
                }
            }
            
            public SimpleVmPowerOpWorkflow_TypedDataContext0(IList<Location> locations, bool computelocationsOffset) : 
                    base(locations) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext0.expectedLocationsCount));
                }
            }
            
            public SimpleVmPowerOpWorkflow_TypedDataContext0(IList<LocationReference> locationReferences) : 
                    base(locationReferences) {
            }
            
            internal static object GetDataContextActivitiesHelper(System.Activities.Activity compiledRoot, bool forImplementation) {
                return CompiledDataContext.GetDataContextActivities(compiledRoot, forImplementation);
            }
            
            internal static CompiledDataContext[] GetCompiledDataContextCacheHelper(object dataContextActivities, System.Activities.ActivityContext activityContext, System.Activities.Activity compiledRoot, bool forImplementation, int compiledDataContextCount) {
                return CompiledDataContext.GetCompiledDataContextCache(dataContextActivities, activityContext, compiledRoot, forImplementation, compiledDataContextCount);
            }
            
            public virtual void SetLocationsOffset(int locationsOffsetValue) {
                this.locationsOffset = locationsOffsetValue;
            }
            
            public static bool Validate(IList<LocationReference> locationReferences, bool validateLocationCount, int offset) {
                if ((validateLocationCount 
                            && (locationReferences.Count < 0))) {
                    return false;
                }
                SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext0.expectedLocationsCount = 0;
                return true;
            }
        }
        
        [GeneratedCode("System.Activities", "4.0.0.0"), 
        EditorBrowsableAttribute(EditorBrowsableState.Never), 
        BrowsableAttribute(false)]
        private class SimpleVmPowerOpWorkflow_TypedDataContext0_ForReadOnly : CompiledDataContext {
            
            private int locationsOffset;
            
            private static int expectedLocationsCount;
            
            public SimpleVmPowerOpWorkflow_TypedDataContext0_ForReadOnly(IList<LocationReference> locations, System.Activities.ActivityContext activityContext, bool computelocationsOffset) : 
                    base(locations, activityContext) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext0_ForReadOnly.expectedLocationsCount));
                }
            }
            
            public SimpleVmPowerOpWorkflow_TypedDataContext0_ForReadOnly(IList<Location> locations, bool computelocationsOffset) : 
                    base(locations) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext0_ForReadOnly.expectedLocationsCount));
                }
            }
            
            public SimpleVmPowerOpWorkflow_TypedDataContext0_ForReadOnly(IList<LocationReference> locationReferences) : 
                    base(locationReferences) {
            }
            
            internal static object GetDataContextActivitiesHelper(System.Activities.Activity compiledRoot, bool forImplementation) {
                return CompiledDataContext.GetDataContextActivities(compiledRoot, forImplementation);
            }
            
            internal static CompiledDataContext[] GetCompiledDataContextCacheHelper(object dataContextActivities, System.Activities.ActivityContext activityContext, System.Activities.Activity compiledRoot, bool forImplementation, int compiledDataContextCount) {
                return CompiledDataContext.GetCompiledDataContextCache(dataContextActivities, activityContext, compiledRoot, forImplementation, compiledDataContextCount);
            }
            
            public virtual void SetLocationsOffset(int locationsOffsetValue) {
                this.locationsOffset = locationsOffsetValue;
            }
            
            public static bool Validate(IList<LocationReference> locationReferences, bool validateLocationCount, int offset) {
                if ((validateLocationCount 
                            && (locationReferences.Count < 0))) {
                    return false;
                }
                SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext0_ForReadOnly.expectedLocationsCount = 0;
                return true;
            }
        }
        
        [GeneratedCode("System.Activities", "4.0.0.0"), 
        EditorBrowsableAttribute(EditorBrowsableState.Never), 
        BrowsableAttribute(false)]
        private class SimpleVmPowerOpWorkflow_TypedDataContext1 : SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext0 {
            
            private int locationsOffset;
            
            private static int expectedLocationsCount;
            
            public SimpleVmPowerOpWorkflow_TypedDataContext1(IList<LocationReference> locations, System.Activities.ActivityContext activityContext, bool computelocationsOffset) : 
                    base(locations, activityContext, false) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1.expectedLocationsCount));
                }
            }
            
            public SimpleVmPowerOpWorkflow_TypedDataContext1(IList<Location> locations, bool computelocationsOffset) : 
                    base(locations, false) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1.expectedLocationsCount));
                }
            }
            
            public SimpleVmPowerOpWorkflow_TypedDataContext1(IList<LocationReference> locationReferences) : 
                    base(locationReferences) {
            }
            
            protected SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM.VMOperationResultOut VmOperationResult {
                get {
                    return ((SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM.VMOperationResultOut)(this.GetVariableValue(this.locationsOffset)));
                }
                set {
                    this.SetVariableValue(this.locationsOffset, value);
                }
            }
            
            protected Trisul.Workflows.Contracts.Models.RequestForm.SubmittedRequestFormDetails RequestFormDetail {
                get {
                    return ((Trisul.Workflows.Contracts.Models.RequestForm.SubmittedRequestFormDetails)(this.GetVariableValue((1 + this.locationsOffset))));
                }
                set {
                    this.SetVariableValue((1 + this.locationsOffset), value);
                }
            }
            
            internal static new CompiledDataContext[] GetCompiledDataContextCacheHelper(object dataContextActivities, System.Activities.ActivityContext activityContext, System.Activities.Activity compiledRoot, bool forImplementation, int compiledDataContextCount) {
                return CompiledDataContext.GetCompiledDataContextCache(dataContextActivities, activityContext, compiledRoot, forImplementation, compiledDataContextCount);
            }
            
            public override void SetLocationsOffset(int locationsOffsetValue) {
                this.locationsOffset = locationsOffsetValue;
                base.SetLocationsOffset(this.locationsOffset);
            }
            
            internal System.Linq.Expressions.Expression __Expr2GetTree() {
                System.Linq.Expressions.Expression<System.Func<SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM.VMOperationResultOut>> expressionTreeLambda = () => this.VmOperationResult;
                return RewriteExpressionTree(expressionTreeLambda);
            }
            
            [System.Diagnostics.DebuggerHidden()]
            public SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM.VMOperationResultOut __Expr2Get() {
                return ((SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM.VMOperationResultOut)(this.VmOperationResult));
            }
            
            public SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM.VMOperationResultOut ValueType___Expr2Get() {
                this.GetValueTypeValues();
                return this.__Expr2Get();
            }
            
            [System.Diagnostics.DebuggerHidden()]
            public void __Expr2Set(SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM.VMOperationResultOut value) {
                this.VmOperationResult = value;
            }
            
            public void ValueType___Expr2Set(SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM.VMOperationResultOut value) {
                this.GetValueTypeValues();
                this.__Expr2Set(value);
                this.SetValueTypeValues();
            }
            
            public static bool Validate(IList<LocationReference> locationReferences, bool validateLocationCount, int offset) {
                if ((validateLocationCount 
                            && (locationReferences.Count < 2))) {
                    return false;
                }
                if (validateLocationCount) {
                    offset = (locationReferences.Count - 2);
                }
                SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1.expectedLocationsCount = 2;
                if (((locationReferences[offset].Name != "VmOperationResult") 
                            || (locationReferences[offset].Type != typeof(SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM.VMOperationResultOut)))) {
                    return false;
                }
                if (((locationReferences[(offset + 1)].Name != "RequestFormDetail") 
                            || (locationReferences[(offset + 1)].Type != typeof(Trisul.Workflows.Contracts.Models.RequestForm.SubmittedRequestFormDetails)))) {
                    return false;
                }
                return SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext0.Validate(locationReferences, false, offset);
            }
        }
        
        [GeneratedCode("System.Activities", "4.0.0.0"), 
        EditorBrowsableAttribute(EditorBrowsableState.Never), 
        BrowsableAttribute(false)]
        private class SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly : SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext0_ForReadOnly {
            
            private int locationsOffset;
            
            private static int expectedLocationsCount;
            
            public SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly(IList<LocationReference> locations, System.Activities.ActivityContext activityContext, bool computelocationsOffset) : 
                    base(locations, activityContext, false) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly.expectedLocationsCount));
                }
            }
            
            public SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly(IList<Location> locations, bool computelocationsOffset) : 
                    base(locations, false) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly.expectedLocationsCount));
                }
            }
            
            public SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly(IList<LocationReference> locationReferences) : 
                    base(locationReferences) {
            }
            
            protected SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM.VMOperationResultOut VmOperationResult {
                get {
                    return ((SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM.VMOperationResultOut)(this.GetVariableValue(this.locationsOffset)));
                }
            }
            
            protected Trisul.Workflows.Contracts.Models.RequestForm.SubmittedRequestFormDetails RequestFormDetail {
                get {
                    return ((Trisul.Workflows.Contracts.Models.RequestForm.SubmittedRequestFormDetails)(this.GetVariableValue((1 + this.locationsOffset))));
                }
            }
            
            internal static new CompiledDataContext[] GetCompiledDataContextCacheHelper(object dataContextActivities, System.Activities.ActivityContext activityContext, System.Activities.Activity compiledRoot, bool forImplementation, int compiledDataContextCount) {
                return CompiledDataContext.GetCompiledDataContextCache(dataContextActivities, activityContext, compiledRoot, forImplementation, compiledDataContextCount);
            }
            
            public override void SetLocationsOffset(int locationsOffsetValue) {
                this.locationsOffset = locationsOffsetValue;
                base.SetLocationsOffset(this.locationsOffset);
            }
            
            internal System.Linq.Expressions.Expression __Expr0GetTree() {
                System.Linq.Expressions.Expression<System.Func<Trisul.Workflows.Contracts.Models.RequestForm.SubmittedRequestFormDetails>> expressionTreeLambda = () => this.RequestFormDetail;
                return RewriteExpressionTree(expressionTreeLambda);
            }
            
            [System.Diagnostics.DebuggerHidden()]
            public Trisul.Workflows.Contracts.Models.RequestForm.SubmittedRequestFormDetails __Expr0Get() {
                return ((Trisul.Workflows.Contracts.Models.RequestForm.SubmittedRequestFormDetails)(this.RequestFormDetail));
            }
            
            public Trisul.Workflows.Contracts.Models.RequestForm.SubmittedRequestFormDetails ValueType___Expr0Get() {
                this.GetValueTypeValues();
                return this.__Expr0Get();
            }
            
            internal System.Linq.Expressions.Expression __Expr1GetTree() {
                System.Linq.Expressions.Expression<System.Func<string>> expressionTreeLambda = () => System.Linq.Enumerable.First(this.RequestFormDetail.Fields, f => f.Name.Equals("SubscriptionId", System.StringComparison.OrdinalIgnoreCase)).ReadAsString();
                return RewriteExpressionTree(expressionTreeLambda);
            }
            
            [System.Diagnostics.DebuggerHidden()]
            public string __Expr1Get() {
                return System.Linq.Enumerable.First(this.RequestFormDetail.Fields, f => f.Name.Equals("SubscriptionId", System.StringComparison.OrdinalIgnoreCase)).ReadAsString();
            }
            
            public string ValueType___Expr1Get() {
                this.GetValueTypeValues();
                return this.__Expr1Get();
            }
            
            internal System.Linq.Expressions.Expression __Expr3GetTree() {
                System.Linq.Expressions.Expression<System.Func<string>> expressionTreeLambda = () => System.Linq.Enumerable.First(this.RequestFormDetail.Fields, f => f.Name.Equals("Operation", System.StringComparison.OrdinalIgnoreCase)).ReadAsString();
                return RewriteExpressionTree(expressionTreeLambda);
            }
            
            [System.Diagnostics.DebuggerHidden()]
            public string __Expr3Get() {
                return System.Linq.Enumerable.First(this.RequestFormDetail.Fields, f => f.Name.Equals("Operation", System.StringComparison.OrdinalIgnoreCase)).ReadAsString();
            }
            
            public string ValueType___Expr3Get() {
                this.GetValueTypeValues();
                return this.__Expr3Get();
            }
            
            internal System.Linq.Expressions.Expression __Expr4GetTree() {
                System.Linq.Expressions.Expression<System.Func<int>> expressionTreeLambda = () => System.Linq.Enumerable.First(this.RequestFormDetail.Fields, f => f.Name.Equals("VmConfigId", System.StringComparison.OrdinalIgnoreCase)).ReadAsNumber();
                return RewriteExpressionTree(expressionTreeLambda);
            }
            
            [System.Diagnostics.DebuggerHidden()]
            public int __Expr4Get() {
                return System.Linq.Enumerable.First(this.RequestFormDetail.Fields, f => f.Name.Equals("VmConfigId", System.StringComparison.OrdinalIgnoreCase)).ReadAsNumber();
            }
            
            public int ValueType___Expr4Get() {
                this.GetValueTypeValues();
                return this.__Expr4Get();
            }
            
            internal System.Linq.Expressions.Expression __Expr5GetTree() {
                System.Linq.Expressions.Expression<System.Func<long>> expressionTreeLambda = () => this.RequestFormDetail.Id;
                return RewriteExpressionTree(expressionTreeLambda);
            }
            
            [System.Diagnostics.DebuggerHidden()]
            public long __Expr5Get() {
                return ((long)(this.RequestFormDetail.Id));
            }
            
            public long ValueType___Expr5Get() {
                this.GetValueTypeValues();
                return this.__Expr5Get();
            }
            
            public static bool Validate(IList<LocationReference> locationReferences, bool validateLocationCount, int offset) {
                if ((validateLocationCount 
                            && (locationReferences.Count < 2))) {
                    return false;
                }
                if (validateLocationCount) {
                    offset = (locationReferences.Count - 2);
                }
                SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext1_ForReadOnly.expectedLocationsCount = 2;
                if (((locationReferences[offset].Name != "VmOperationResult") 
                            || (locationReferences[offset].Type != typeof(SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM.VMOperationResultOut)))) {
                    return false;
                }
                if (((locationReferences[(offset + 1)].Name != "RequestFormDetail") 
                            || (locationReferences[(offset + 1)].Type != typeof(Trisul.Workflows.Contracts.Models.RequestForm.SubmittedRequestFormDetails)))) {
                    return false;
                }
                return SimpleVmPowerOpWorkflow.SimpleVmPowerOpWorkflow_TypedDataContext0_ForReadOnly.Validate(locationReferences, false, offset);
            }
        }
    }
}
