<%@ Page Language="C#" Inherits="PelvaVo.SettingsWorkPeriod" %>
<%@ Register TagPrefix="igtxt" Namespace="Infragistics.WebUI.WebDataInput" Assembly="Infragistics.WebUI" %>
<html>
<body>
<form id="Form1" runat="server">
<asp:CheckBox id="cbxAutoWork" runat="server" />
<asp:Label id="Label6" runat="server" />
<asp:CheckBox id="cbxAllPeriods" runat="server" />
<igtxt:WebNumericEdit id="wneYear" runat="server" />
<asp:Button id="btnUp" runat="server" />
<asp:DropDownList id="ddlPrd" runat="server"><asp:ListItem Value="0" /><asp:ListItem Value="1" /><asp:ListItem Value="2" /><asp:ListItem Value="3" /><asp:ListItem Value="4" /><asp:ListItem Value="5" /><asp:ListItem Value="6" /><asp:ListItem Value="7" /><asp:ListItem Value="8" /><asp:ListItem Value="9" /><asp:ListItem Value="10" /><asp:ListItem Value="11" /><asp:ListItem Value="12" /></asp:DropDownList>
<asp:Button id="btnDown" runat="server" />
<asp:Label id="Label5" runat="server" />
<asp:Label id="Label1" runat="server" />
<asp:TextBox id="docsInDocList" runat="server" />
<asp:Label id="Label2" runat="server" />
<asp:TextBox id="docsInDictionary" runat="server" />
<asp:Label id="Label3" runat="server" />
<asp:TextBox id="docsInEditReport" runat="server" />
<asp:Label id="Label4" runat="server" />
<asp:TextBox id="rowHeightInEditReport" runat="server" />
<asp:CheckBox id="nstNumberingRow" runat="server" />
<asp:Button id="btnSave" runat="server" OnClick="btnSave_Click" />
<asp:Button id="btnClose" runat="server" />
</form>
</body>
</html>
