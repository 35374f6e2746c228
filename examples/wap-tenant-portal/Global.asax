<%@ Application Language="C#" Inherits="SelbeLix.Examples.WapTenantPortal.TenantPortalApplication" %>
