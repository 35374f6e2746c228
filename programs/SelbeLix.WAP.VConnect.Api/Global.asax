<%@ Application Inherits="SelbeLix.Api.SelbeLixApi" Language="C#" %>
