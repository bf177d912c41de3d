<%@ Application Codebehind="src/Global.asax.cs" Inherits="RestObvaria.WebApiApplication" Language="C#" %>
