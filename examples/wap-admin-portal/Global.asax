<%@ Application Language="C#" Inherits="SelbeLix.Examples.WapAdminPortal.AdminPortalApplication" %>
