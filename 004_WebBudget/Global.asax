<%@ Application Inherits="WebBudget.Global" Language="C#" %>
