<%@ Page Language="C#" Inherits="WebBudget.UserSettingsRefEdit" %>
<%@ Register TagPrefix="igtbl" Namespace="Infragistics.WebUI.UltraWebGrid" Assembly="Infragistics.WebUI" %>
<%@ Register TagPrefix="igtbar" Namespace="Infragistics.WebUI.UltraWebToolbar" Assembly="Infragistics.WebUI" %>
<html>
<body>
<form id="Form1" runat="server">
<igtbar:UltraWebToolbar id="uwt" runat="server" />
<igtbl:UltraWebGrid id="uwg1" runat="server" />
<input type="hidden" id="hiddenValue" runat="server" />
<asp:Button id="btOk" runat="server" />
<asp:Button id="btCancel" runat="server" />
<asp:Button id="btSave" runat="server" />
</form>
</body>
</html>
