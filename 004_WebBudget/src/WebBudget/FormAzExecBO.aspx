<%@ Page Language="C#" Inherits="WebBudget.FormAzExecBO" %>
<%@ Register Assembly="Infragistics.WebUI" Namespace="Infragistics.WebUI.UltraWebGrid" TagPrefix="igtbl" %>
<html>
<head runat="server"><title></title></head>
<body>
<form id="Form1" runat="server">
<asp:Panel id="Panel2" runat="server" />
<asp:Button id="btCount" runat="server" />
<asp:Button id="downloadURL" runat="server" OnClick="downloadURL_Click" />
<igtbl:UltraWebGrid id="uwg1" runat="server" OnColumnMove="uwg1_ColumnMove" />
</form>
</body>
</html>
