<%@ Page Language="C#" Inherits="WebBudget.FormDictionaryTree" %>
<html>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>
