<%@ Page Language="C#" Inherits="SaveLoadDocs.doceodcontrol" %>
<html>
<body>
<form id="Form1" runat="server">
<asp:Label id="lbError" runat="server" />
<asp:DataGrid id="dg" runat="server">
<Columns><asp:TemplateColumn><ItemTemplate><asp:CheckBox id="checkBox" runat="server" /></ItemTemplate></asp:TemplateColumn></Columns>
</asp:DataGrid>
<asp:PlaceHolder id="PlaceHolder1" runat="server" />
<asp:Button id="btSave" runat="server" />
<asp:Button id="btLoad" runat="server" />
<asp:Button id="btClose" runat="server" />
</form>
</body>
</html>
