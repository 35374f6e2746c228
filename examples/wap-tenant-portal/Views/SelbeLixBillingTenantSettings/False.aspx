<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>False
