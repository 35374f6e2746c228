/*
 * Code-behind for a XAML-defined workflow activity whose input is a submitted request form.
 */
namespace SelbeLix.WAP.VConnect.Workflows.Activities
{
    using System.Activities;
    using System.Activities.Expressions;
    using Trisul.Workflows.Contracts.Models.RequestForm;

    /// <summary>
    /// Activity
    /// </summary>
    public sealed partial class TwoTierDeploymentRequest
    {
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public TwoTierDeploymentRequest()
        {
            // Builds the activity from its XAML markup.
            this.InitializeComponent();
        }


        /// <summary>
        /// Input argument that the caller binds to supply the submitted request form when the
        /// activity runs.
        /// </summary>
        public InArgument<SubmittedRequestFormDetails> RequestFormDetail
        {
            get;
            set;
        }
    }
}
