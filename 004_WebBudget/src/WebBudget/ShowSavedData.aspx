<%@ Page Language="C#" Inherits="WebBudget.ShowSavedData" %>
<html>
<body>
<form id="Form1" runat="server">
<asp:DataGrid id="DataGrid1" runat="server" />
<asp:TextBox id="TextBox1" runat="server" />
</form>
</body>
</html>
