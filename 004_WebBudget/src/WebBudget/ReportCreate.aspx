<%@ Page Language="C#" Inherits="WebBudget.ReportCreate" %>
<html>
<head><title></title></head>
<body>
<form id="Form1" runat="server">
<asp:Label id="LbNameRep" runat="server" />
<asp:Label id="LbResult" runat="server" />
<asp:Label id="LbResult0" runat="server" />
<asp:Label id="LbResult1" runat="server" />
<asp:TextBox id="TbProtokol" runat="server" />
</form>
</body>
</html>
