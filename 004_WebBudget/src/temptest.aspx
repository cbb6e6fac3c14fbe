<%@ Page Language="C#" Inherits="TestPage" %>
