<%@ Page Language="C#" Inherits="WebBudget.SelectOtrasl" %>
<%@ Register TagPrefix="igtbl" Namespace="Infragistics.WebUI.UltraWebGrid" Assembly="Infragistics.WebUI" %>
<html>
<body>
<form id="Form1" runat="server">
<igtbl:UltraWebGrid id="uwg1" runat="server" />
<asp:Button id="btnSave" runat="server" OnClick="btnSave_Click" />
</form>
</body>
</html>
