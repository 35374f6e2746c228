/*
 * Loads the workflow body from an embedded XAML resource straight into this instance and adds the
 * compiled-expression entry points. EndInit triggers the load, and the location-reference
 * InvokeExpression resolves each reference before delegating.
 */
namespace SelbeLix.WAP.VConnect.Workflows.Activities
{
    using System.Activities;
    using System.Activities.XamlIntegration;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xaml;

    // The members the XAML build generates beside the compiled expressions: loading the activity
    // body from the embedded TwoTierDeploymentRequest.xaml and the expression-root entry points
    // not in the generated files.
    public partial class TwoTierDeploymentRequest
    {
        private bool _contentLoaded;

        private Activity rootActivity;

        public string GetLanguage()
        {
            return "C#";
        }

        public object InvokeExpression(int expressionId, IList<LocationReference> locations, ActivityContext activityContext)
        {
            return InvokeExpression(expressionId, locations.Select(l => l.GetLocation(activityContext)).ToList());
        }

        /// <summary>
        /// The flag is set before loading, so a second call does not retry a load that failed.
        /// </summary>
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;

            var assembly = typeof(TwoTierDeploymentRequest).Assembly;
            var resourceName = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("TwoTierDeploymentRequest.xaml"));
            if (resourceName == null)
            {
                throw new System.InvalidOperationException("The workflow definition TwoTierDeploymentRequest.xaml is not embedded in " + assembly.FullName + ".");
            }

            using (var stream = assembly.GetManifestResourceStream(resourceName))
            {
                var schemaContext = new XamlSchemaContext(new[] { assembly, typeof(Activity).Assembly });
                var reader = new XamlXmlReader(stream, schemaContext, new XamlXmlReaderSettings { LocalAssembly = assembly });
                var writer = ActivityXamlServices.CreateBuilderWriter(new XamlObjectWriter(schemaContext, new XamlObjectWriterSettings { RootObjectInstance = this }));
                XamlServices.Transform(reader, writer);
            }
        }

        void System.ComponentModel.ISupportInitialize.BeginInit()
        {
        }

        void System.ComponentModel.ISupportInitialize.EndInit()
        {
            InitializeComponent();
        }
    }
}
