<%@ Application Codebehind="Global.asax.cs" Inherits="MIROVIA.Services.YN.WebApi.Global" Language="C#" %>
