/*
 * Defines the contract for building a link string from an email id and a target page.
 */
namespace SelbeLix.Billing.WAP.Services.Contracts
{
    public interface IWhcmsProviderService
    {
        string GetWHMCSAutoAuthLink(string emailId, string gotoPage);
    }
}
