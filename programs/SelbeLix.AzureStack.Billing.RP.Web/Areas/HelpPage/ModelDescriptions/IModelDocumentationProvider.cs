namespace SelbeLix.AzureStack.Billing.RP.Web.Areas.HelpPage.ModelDescriptions
{
    using System;
    using System.Reflection;

    /// <summary>
    /// Model description provider.
    /// </summary>
    public interface IModelDocumentationProvider
    {
        /// <summary>
        /// Given the member get the documentation
        /// </summary>
        /// <param name="member">The member</param>
        /// <returns></returns>
        string GetDocumentation(MemberInfo member);

        /// <summary>
        /// Given the type get the documentation
        /// </summary>
        /// <param name="type">The type</param>
        /// <returns></returns>
        string GetDocumentation(Type type);
    }
}
