<%@ Application Codebehind="MvcApplication.cs" Inherits="Logistyka.Web.MvcApplication" Language="C#" %>
