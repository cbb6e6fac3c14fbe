<%@ Page Language="C#" Inherits="SelectDiagramType" %>
<html>
<body>
<form id="form1" runat="server">
<asp:Label id="Label1" runat="server" />
<asp:RadioButtonList id="RadioButtonList1" runat="server" />
<asp:Label id="Label2" runat="server" />
<asp:RadioButtonList id="RadioButtonList2" runat="server" />
</form>
</body>
</html>
