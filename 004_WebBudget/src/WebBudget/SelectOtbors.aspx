<%@ Page Language="C#" Inherits="WebBudget.SelectOtbors" %>
<%@ Register TagPrefix="igtbl" Namespace="Infragistics.WebUI.UltraWebGrid" Assembly="Infragistics.WebUI" %>
<html>
<body>
<form id="Form1" runat="server">
<igtbl:UltraWebGrid id="UltraWebGrid1" runat="server" />
<asp:Button id="Button1" runat="server" OnClick="Button1_Click" />
<asp:Button id="Button2" runat="server" OnClick="Button2_Click" />
<asp:Button id="Button3" runat="server" OnClick="Button3_Click" />
</form>
</body>
</html>
