<%@ Page Language="C#" Inherits="WebBudget.FormExLimitRospis" %>
<%@ Register Assembly="Infragistics.WebUI" Namespace="Infragistics.WebUI.WebSchedule" TagPrefix="igsch" %>
<%@ Register Assembly="Infragistics.WebUI" Namespace="Infragistics.WebUI.WebDataInput" TagPrefix="igtxt" %>
<html>
<body>
<form id="form1" runat="server">
<asp:Label id="Label1" runat="server" />
<igsch:WebDateChooser id="tDate" runat="server" />
<asp:Label id="Label3" runat="server" />
<igsch:WebDateChooser id="tDateDoc" runat="server" />
<asp:Label id="Label2" runat="server" />
<asp:DropDownList id="ddlPeriod" runat="server" />
<asp:RadioButtonList id="nMode" runat="server"><asp:ListItem Value="0" /><asp:ListItem Value="1" /></asp:RadioButtonList>
<asp:RadioButtonList id="UseChanges" runat="server"><asp:ListItem Value="0" /><asp:ListItem Value="1" /></asp:RadioButtonList>
<asp:RadioButtonList id="FullRecalc" runat="server"><asp:ListItem Value="0" /><asp:ListItem Value="1" /></asp:RadioButtonList>
<igtxt:WebTextEdit id="dAccounts" runat="server" />
<igtxt:WebTextEdit id="dEK" runat="server" />
<asp:Label id="Label4" runat="server" />
<asp:DropDownList id="ddlRound" runat="server" />
<asp:Label id="Label5" runat="server" />
<asp:TextBox id="Percent" runat="server" />
<asp:Button id="btExec" runat="server" />
<asp:Button id="btExit" runat="server" />
</form>
</body>
</html>
