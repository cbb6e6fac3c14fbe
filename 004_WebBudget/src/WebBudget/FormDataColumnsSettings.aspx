<%@ Page Language="C#" Inherits="WebBudget.FormDataColumnsSettings" %>
<%@ Register Assembly="Infragistics.WebUI" Namespace="Infragistics.WebUI.UltraWebGrid" TagPrefix="igtbl" %>
<html>
<body>
<form id="Form1" runat="server">
<asp:ImageButton id="btUp" runat="server" />
<asp:ImageButton id="btDown" runat="server" />
<asp:ImageButton id="btRestore" runat="server" />
<asp:Label id="lbTitle" runat="server" />
<igtbl:UltraWebGrid id="uwg" runat="server" />
<asp:Button id="btExecute" runat="server" />
<asp:Button id="btExit" runat="server" />
</form>
</body>
</html>
