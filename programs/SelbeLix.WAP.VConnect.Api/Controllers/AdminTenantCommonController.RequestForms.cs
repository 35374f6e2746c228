/*
 * Maps a stored request form to the API's output shape as a plain field-by-field copy.
 */
using SelbeLix.WAP.VConnect.DataContracts.RequestManagement;
using Trisul.Workflows.RequestManagement.Data.Submission;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public abstract partial class AdminTenantCommonController
    {
        /// <summary>A request form as the API returns it.</summary>
        protected static RequestFormOut GetRequestFormOut(RequestForm form)
        {
            // RequestStatus is the member name of the FormState enum, so renaming a member changes
            // the text clients see; a null form throws NullReferenceException.
            return new RequestFormOut
            {
                Id = form.Id,
                Title = form.Title,
                RequestDefinitionId = form.RequestDefinitionId,
                FormState = form.FormState,
                RequestStatus = form.FormState.ToString(),
                SubmittedByUserId = form.SubmittedByUserId,
                SubmittedDate = form.SubmittedDate
            };
        }
    }
}
