<%@ Application Language="C#" Inherits="SelbeLix.WAP.Billing.Api.Global.WebApiApplication" %>
