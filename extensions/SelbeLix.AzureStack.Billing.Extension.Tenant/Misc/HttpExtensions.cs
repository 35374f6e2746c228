/*
 * Copies an incoming request onto an outgoing HttpWebRequest so it can be forwarded: the method,
 * ordinary headers, the headers HttpWebRequest accepts only through properties, an extended
 * X-Forwarded-For and, when present, the body. The body is written to the destination's request
 * stream, so this must run before the destination is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;


namespace SelbeLix.AzureStack.Billing.Extension.Tenant.Misc
{
    public static class HttpExtensions
    {
        public static void CopyTo(this HttpRequestBase source, HttpWebRequest destination)
        {
            // WebRequest properties
            destination.Method = source.HttpMethod;

            // HttpRequestBase and HttpWebRequest have 10 properties/methods that expose HTTP headers
            // The following seven properties/methods are already present HttpWebRequest so they must not be copied again
            //     source.AcceptTypes -> destination.Accept
            //     source.ContentLength -> destination.ContentLength
            //     source.ContentType -> destination.ContentType
            //     source.UrlReferrer -> destination.Referer
            //     source.UserAgent -> destination.UserAgent
            //     source.Headers["Connection"] -> destination.Connection
            //     source.Headers["Date"] -> destination.Date

            // The following three properties/methods are special cases
            //     source.Headers["X-Forwarded-For"] -> destination.Headers["X-Forwarded-For"]
            //     source.Headers["Expect"] -> destination.Expect
            //     source.Headers["Transfer-Encoding"] -> destination.TransferEncoding

            // Copy unrestricted headers
            foreach (var key in source.Headers.AllKeys)
            {
                // Each skipped key is a header that HttpWebRequest refuses in its Headers
                // collection; Accept, Content-Type, Referer and User-Agent are set through
                // properties below, and the rest are not forwarded.
                switch (key)
                {
                    case "Connection": continue;
                    case "Content-Length": continue;
                    case "Date": continue;
                    case "Expect": continue;
                    case "Host": continue;
                    case "If-Modified-Since": continue;
                    case "Range": continue;
                    case "Transfer-Encoding": continue;

                    case "Proxy-Connection": continue;
                    case "Accept": continue;
                    case "Content-Type": continue;
                    case "Referer": continue;
                    case "User-Agent": continue;
                }
                // The indexer returns repeated source headers as one comma-joined value and
                // replaces any existing destination value.
                destination.Headers[key] = source.Headers[key];
            }

            // Copy the special cases
            if (source.AcceptTypes != null && source.AcceptTypes.Any())
            {
                destination.Accept = String.Join(",", source.AcceptTypes);
            }
            destination.ContentType = source.ContentType;

            var referrer = source.UrlReferrer;
            if (referrer != null)
            {
                destination.Referer = referrer.AbsoluteUri;
            }
            destination.UserAgent = source.UserAgent;

            if (!source.IsLocal)
            {
                if (source.Headers.AllKeys.Contains("X-Forwarded-For"))
                {
                    destination.Headers["X-Forwarded-For"] = string.Format("{0}, {1}", source.Headers["X-Forwarded-For"], source.UserHostAddress);
                }
                else
                {
                    destination.Headers["X-Forwarded-For"] = source.UserHostAddress;
                }
            }

            // HttpWebRequest throws if a GET or HEAD request asks for a request stream, so only
            // other methods with a positive Content-Length send a body.
            if ((source.HttpMethod != "GET") && (source.HttpMethod != "HEAD") && (source.ContentLength > 0))
            {
                var destinationStream = destination.GetRequestStream();
                source.InputStream.CopyTo(destinationStream);
                destinationStream.Close();
            }
        }
    }
}
