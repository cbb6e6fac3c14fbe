<%@ Page Language="C#" Inherits="SelectDiagramType" %>
<html>
<body>
<form id="form1" runat="server">
<asp:Label id="Label1" runat="server" />
<asp:RadioButtonList id="RadioButtonList1" runat="server">
<asp:ListItem Value="1" Selected="True" />
<asp:ListItem Value="2" />
</asp:RadioButtonList>
<asp:Label id="Label2" runat="server" />
<asp:RadioButtonList id="RadioButtonList2" runat="server">
<asp:ListItem Value="0" Selected="True" />
<asp:ListItem Value="1" />
<asp:ListItem Value="2" />
</asp:RadioButtonList>
</form>
</body>
</html>
