<%@ Page Language="C#" Inherits="ViewExistReport" %>
