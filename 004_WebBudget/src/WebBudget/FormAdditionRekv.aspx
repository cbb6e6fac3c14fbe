<%@ Page Language="C#" Inherits="WebBudget.FormAdditionRekv" %>
<%@ Register Assembly="Infragistics.WebUI" Namespace="Infragistics.WebUI.UltraWebGrid" TagPrefix="igtbl" %>
<html>
<body>
<form id="Form1" runat="server">
<igtbl:UltraWebGrid id="uwg" runat="server" />
<asp:Button id="btSave" runat="server" />
<asp:Button id="btCancel" runat="server" />
</form>
</body>
</html>
