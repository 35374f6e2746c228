<%@ Application Language="C#" Inherits="SelbeLix.Examples.AzureStackPortal.AzureStackPortalApplication" %>
