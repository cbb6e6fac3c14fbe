<%@ Page Language="C#" Inherits="WebBudget.ReportsList" %>
<html>
<body>
<form id="Form1" runat="server">
<asp:HyperLink id="hlBack" runat="server" />
<asp:PlaceHolder id="DOC" runat="server" />
</form>
</body>
</html>
