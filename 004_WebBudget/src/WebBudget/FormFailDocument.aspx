<%@ Page Language="C#" Inherits="WebBudget.FormFailDocument" %>
<%@ Register Assembly="Infragistics.WebUI" Namespace="Infragistics.WebUI.WebDataInput" TagPrefix="igtxt" %>
<html>
<body>
<form id="Form1" runat="server">
<igtxt:WebTextEdit id="wtereason" runat="server" />
<asp:Button id="btSave" runat="server" />
<asp:Button id="btExit" runat="server" />
</form>
</body>
</html>
