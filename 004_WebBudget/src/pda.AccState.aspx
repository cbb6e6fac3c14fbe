<%@ Page Language="C#" Inherits="pda_AccState" %>
<html>
<head runat="server"></head>
<body>
<form id="Form1" runat="server">
<asp:HyperLink id="hlBack" runat="server" />
<asp:TextBox id="tbDate" runat="server" />
<asp:TextBox id="tbAccount" runat="server" />
<asp:Label id="AccName" runat="server" />
<asp:PlaceHolder id="DOC" runat="server" />
</form>
</body>
</html>
