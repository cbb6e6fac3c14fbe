<%@ Page Language="C#" Inherits="WebBudget.A_FormReport" %>
<html>
<head runat="server"><title></title></head>
<body>
<form id="Form1" runat="server">
<asp:Label id="lblTitle" runat="server" />
<asp:DropDownList id="SqueryVariant" runat="server" />
<asp:Panel id="pnLeft" runat="server" />
<asp:Panel id="pnControls" runat="server" />
</form>
</body>
</html>
