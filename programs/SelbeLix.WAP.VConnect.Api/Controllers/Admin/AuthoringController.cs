/*
 * Exposes admin endpoints for running authored workflows and scripts. Each endpoint applies the
 * same checks in order: the IsAdvancedPowerScript app setting must parse as true, then the
 * database setting must validate. RunWorkflow hands the package and its inputs to the request
 * management service and returns the new workflow id. GenerateScript and ExecuteScript both choose
 * a simple or a full script job from the input flag; the first returns the processed script text,
 * the second starts the job. A failed database check throws in RunWorkflow but yields null from
 * the other two.
 */
using SelbeLix.Api;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts.Authoring;
using SelbeLix.WAP.VConnect.ScriptExtensions;
using System;
using System.Web;
using System.Web.Http;
using System.Configuration;
using System.Activities;
using Trisul.Workflows.Contracts.Utils;
using Trisul.Workflows.RequestManagementService;

namespace SelbeLix.WAP.VConnect.Api.Controllers.Admin
{
    public class AuthoringController : VConnectCommonController
    {

        public AuthoringController() : base()
        {
        }

        [HttpPost]
        public Guid RunWorkflow(RunWorkflowPackageInput packageInput)
        {
            this.Validate();

            if (!this.RepositoryFactory.ValidateDbSetting())
            {
                throw new Exception(Resources.Strings.DB_Update_Runner);
            }

            string userName = SelbeLixApi.GetCurrentUserName(HttpContext.Current);

            var context = GetRmsContext();
            // The identity holds the package name, a version parsed from a string (a value like
            // "2.1" parses, while "2" alone throws because Version needs at least two parts) and
            // the package serialized, compressed and Base64-encoded.
            WorkflowIdentity wfIdentity = new WorkflowIdentity(packageInput.PackageDefinition.Name, new Version(packageInput.PackageDefinition.Version), SerializationUtil.JsonSerializeAndCompressToBase64(packageInput.PackageDefinition.Package));

            Guid workFlowId = context.ManagementService.CreateWorkflow(packageInput.PackageDefinition.Package, packageInput.Inputs, wfIdentity, true);

            return workFlowId;
        }

        [HttpPost]
        public string GenerateScript(ExecuteScriptInput input)
        {
            this.Validate();

            if (!this.RepositoryFactory.ValidateDbSetting())
            {
                // Unlike RunWorkflow, a failed database check here returns null instead of
                // throwing.
                return null;
            }
            string userName = SelbeLixApi.GetCurrentUserName(HttpContext.Current);
            if (input.IsSimpleScript)
            {
                // Simple scripts fall back to DefaultSystemAdmin when no subscription id is given,
                // while full script jobs receive SubscriptionId as is, null included.
                var executor = new ExecuteSimpleScriptJob(this.RepositoryFactory, input.SubscriptionId ?? VConnectConstants.DefaultSystemAdmin, input, userName);
                return executor.GetScript().GetProcessedScript();
            }
            else
            {
                var executor = new ExecuteScriptJob(this.RepositoryFactory, input.SubscriptionId, input, userName);
                return executor.CreateScript().GetProcessedScript();
            }
        }

        [HttpPost]
        public LongRunningJobInfo ExecuteScript(ExecuteScriptInput input)
        {
            this.Validate();

            if (!this.RepositoryFactory.ValidateDbSetting())
            {
                return null;
            }
            string userName = SelbeLixApi.GetCurrentUserName(HttpContext.Current);
            if (input.IsSimpleScript)
            {
                var executor = new ExecuteSimpleScriptJob(this.RepositoryFactory, input.SubscriptionId ?? VConnectConstants.DefaultSystemAdmin, input, userName);
                // Both branches return the job info from Start, which is what callers use to track
                // the running job.
                return executor.Start();
            }
            else
            {
                var executor = new ExecuteScriptJob(this.RepositoryFactory, input.SubscriptionId, input, userName);
                return executor.Start();
            }
        }

        /// <summary>
        /// Throws unless the setting parses as a boolean true. A missing setting or a value such as
        /// "yes" fails TryParse and leaves result false, while "True" or "true" both pass because
        /// parsing ignores case.
        /// </summary>
        private void Validate()
        {
            string isAdvanced = System.Configuration.ConfigurationManager.AppSettings["IsAdvancedPowerScript"];
            bool result=false;
            bool.TryParse(isAdvanced, out result);
            if (result == false)
            {
                throw new Exception(Resources.Strings.Authoring_Not_Enabled_Message);
            }
        }

    }
}
