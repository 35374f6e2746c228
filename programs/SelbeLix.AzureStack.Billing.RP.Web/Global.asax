<%@ Application Language="C#" Inherits="SelbeLix.AzureStack.Billing.RP.Web.BillingRpHttpApplication" %>
