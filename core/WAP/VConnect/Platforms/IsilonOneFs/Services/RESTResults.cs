/*
 * Declares REST exception types. RESTObjectNotFoundException derives from RESTFaultException, so
 * any handler that catches RESTFaultException also catches it.
 */
using System;

namespace SelbeLix.WAP.VConnect.Platforms.IsilonOneFs.Services
{
    public class RESTFaultException : Exception
    {
        public string Response { get; set; }
        public RESTFaultException(string message) : base(message) { }
    }

    public class RESTObjectNotFoundException : RESTFaultException
    {
        public RESTObjectNotFoundException(string message) : base(message) { }
    }

}
