<%@ Page Language="C#" Inherits="WebBudget.UserSettings" %>
<%@ Register TagPrefix="igtxt" Namespace="Infragistics.WebUI.WebDataInput" Assembly="Infragistics.WebUI" %>
<%@ Register TagPrefix="igsch" Namespace="Infragistics.WebUI.WebSchedule" Assembly="Infragistics.WebUI" %>
<html>
<body>
<form id="Form1" runat="server">
<asp:Label id="lbUser" runat="server" />
<asp:CheckBox id="cbChange" runat="server" />
<asp:Label id="Label3" runat="server" />
<asp:DropDownList id="ddlShow" runat="server" />
<asp:Label id="Label2" runat="server" />
<igsch:WebDateChooser id="wdcCurrent1" runat="server" />
<asp:Label id="Label1" runat="server" />
<igsch:WebDateChooser id="wdcBegin1" runat="server" />
<asp:Label id="Label4" runat="server" />
<igsch:WebDateChooser id="wdcEnd1" runat="server" />
<asp:Label id="Label6" runat="server" />
<igtxt:WebTextEdit id="wteCAccount" runat="server" />
<asp:Label id="Label5" runat="server" />
<asp:TextBox id="tbDocNum" runat="server" />
<asp:Label id="Label7" runat="server" />
<asp:DropDownList id="ddlRepGenFormat" runat="server" />
<asp:Button id="btOk" runat="server" />
<asp:Button id="btCancel" runat="server" />
</form>
</body>
</html>
