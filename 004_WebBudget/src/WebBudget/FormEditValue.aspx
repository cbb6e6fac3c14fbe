<%@ Page Language="C#" Inherits="WebBudget.FormEditValue" %>
<%@ Register Assembly="Infragistics.WebUI" Namespace="Infragistics.WebUI.WebSchedule" TagPrefix="igsch" %>
<html>
<body>
<form id="Form1" runat="server">
<asp:Label id="lbCaption" runat="server" />
<igsch:WebDateChooser id="wdcText" runat="server" />
<asp:TextBox id="tbField" runat="server" />
<asp:Button id="btOk" runat="server" />
<asp:Button id="btCancel" runat="server" />
</form>
</body>
</html>
