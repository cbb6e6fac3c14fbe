<%@ Page Language="C#" Inherits="WebBudget.FormChoiceDocCode" %>
<html>
<body>
<form id="Form1" runat="server">
<asp:DropDownList id="ddlDocNames" runat="server" />
<asp:Button id="btOk" runat="server" />
</form>
</body>
</html>
