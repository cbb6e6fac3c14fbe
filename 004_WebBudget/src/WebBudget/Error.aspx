<%@ Page Language="C#" Inherits="WebBudget.Migrated_Error" %>
<html>
<body>
<form id="Form1" runat="server">
<asp:Label id="lbError" runat="server" />
<asp:Button id="btClose" runat="server" />
<asp:Button id="btBack" runat="server" />
<asp:DataGrid id="dg" runat="server" />
</form>
</body>
</html>
