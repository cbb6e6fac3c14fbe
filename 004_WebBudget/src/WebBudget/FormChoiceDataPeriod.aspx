<%@ Page Language="C#" Inherits="WebBudget.FormChoiceDataPeriod" %>
<%@ Register Assembly="Infragistics.WebUI" Namespace="Infragistics.WebUI.WebSchedule" TagPrefix="igsch" %>
<html>
<body>
<form id="form1" runat="server">
<asp:RadioButton id="rb1" runat="server" />
<igsch:WebDateChooser id="wdcfrom" runat="server" />
<igsch:WebDateChooser id="wdcto" runat="server" />
<asp:RadioButton id="rb2" runat="server" />
<igsch:WebDateChooser id="wdcby" runat="server" />
<asp:RadioButton id="rb3" runat="server" />
<asp:TextBox id="tmonths" runat="server" />
<asp:RadioButton id="rb4" runat="server" />
<asp:TextBox id="tdays" runat="server" />
<asp:RadioButton id="rb5" runat="server" />
<asp:Button id="btExec" runat="server" />
<asp:Button id="btExit" runat="server" />
</form>
</body>
</html>
