/*
 * Marks whether a help-page sample shows a request or a response.
 */
namespace SelbeLix.AzureStack.Billing.RP.Web.Areas.HelpPage
{
    public enum SampleDirection
    {
        Request,
        Response
    }
}
