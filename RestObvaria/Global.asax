<%@ Application Codebehind="Global.asax.cs" Inherits="RestObvaria.WebApiApplication" Language="C#" %>
