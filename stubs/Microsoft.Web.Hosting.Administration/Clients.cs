// Stand-in for the Windows Azure Pack Websites admin and tenant (cloud) clients (Microsoft.Web.Hosting.Administration.Client):
// WCF REST clients that call the Websites management endpoint the caller's ServiceEndpoint names.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Xml;

namespace Microsoft.Web.Hosting.Administration.Client
{
    [ServiceContract]
    public interface IWebAdminService
    {
        [OperationContract, WebGet(UriTemplate = "systems", ResponseFormat = WebMessageFormat.Json)]
        List<WebSystem> GetSystems();

        [OperationContract, WebGet(UriTemplate = "systems/{systemName}/sites", ResponseFormat = WebMessageFormat.Json)]
        SiteList GetSystemSites(string systemName);
    }

    [ServiceContract]
    public interface IWebCloudService
    {
        [OperationContract, WebGet(UriTemplate = "subscriptions/{subscription}/webspaces/{webSpace}/sites/{siteName}/publishxml", ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
        XmlElement GetPublishingProfileXml(string subscription, string webSpace, string siteName);

        [OperationContract, WebGet(UriTemplate = "subscriptions/{subscription}/webspaces/{webSpace}/sites/{siteName}/config/appsettings", ResponseFormat = WebMessageFormat.Json)]
        NameValuePropertyBag GetSiteAppSettings(string subscription, string webSpace, string siteName);

        [OperationContract, WebGet(UriTemplate = "subscriptions/{subscription}/webspaces/{webSpace}/sites/{siteName}/config/connectionstrings", ResponseFormat = WebMessageFormat.Json)]
        ConnStringPropertyBag GetSiteConnectionStrings(string subscription, string webSpace, string siteName);

        [OperationContract, WebGet(UriTemplate = "subscriptions/{subscription}/webspaces/{webSpace}/sites/{siteName}/config", ResponseFormat = WebMessageFormat.Json)]
        SiteConfig GetSiteConfig(string subscription, string webSpace, string siteName);

        [OperationContract, WebGet(UriTemplate = "subscriptions/{subscription}/webspaces/{webSpace}/sites/{siteName}/config/metadata", ResponseFormat = WebMessageFormat.Json)]
        NameValuePropertyBag GetSiteMetadata(string subscription, string webSpace, string siteName);
    }

    public class WebAdminClient : ClientBase<IWebAdminService>, IWebAdminService
    {
        public WebAdminClient(ServiceEndpoint endpoint) : base(endpoint) { }
        public List<WebSystem> GetSystems() { return Channel.GetSystems(); }
        public SiteList GetSystemSites(string systemName) { return Channel.GetSystemSites(systemName); }
    }

    public class WebCloudClient : ClientBase<IWebCloudService>, IWebCloudService, IDisposable
    {
        public WebCloudClient(ServiceEndpoint endpoint) : base(endpoint) { }
        public XmlElement GetPublishingProfileXml(string subscription, string webSpace, string siteName) { return Channel.GetPublishingProfileXml(subscription, webSpace, siteName); }
        public NameValuePropertyBag GetSiteAppSettings(string subscription, string webSpace, string siteName) { return Channel.GetSiteAppSettings(subscription, webSpace, siteName); }
        public ConnStringPropertyBag GetSiteConnectionStrings(string subscription, string webSpace, string siteName) { return Channel.GetSiteConnectionStrings(subscription, webSpace, siteName); }
        public SiteConfig GetSiteConfig(string subscription, string webSpace, string siteName) { return Channel.GetSiteConfig(subscription, webSpace, siteName); }
        public NameValuePropertyBag GetSiteMetadata(string subscription, string webSpace, string siteName) { return Channel.GetSiteMetadata(subscription, webSpace, siteName); }
    }
}
