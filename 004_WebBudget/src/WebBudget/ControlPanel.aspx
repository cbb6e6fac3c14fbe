<%@ Page Language="C#" Inherits="WebBudget.ControlPanel" %>
<%@ Register TagPrefix="igsch" Namespace="Infragistics.WebUI.WebSchedule" Assembly="Infragistics.WebUI" %>
<html>
<body>
<form id="form1" runat="server">
<asp:Label id="Label1" runat="server" />
<igsch:WebDateChooser id="WebDateChooser2" runat="server" OnValueChanged="WebDateChooser1_ValueChanged" />
<igsch:WebDateChooser id="WebDateChooser3" runat="server" />
<asp:Label id="Label6" runat="server" />
<asp:Label id="Label5" runat="server" />
<asp:Label id="Label3" runat="server" />
<asp:Label id="Label2" runat="server" />
</form>
</body>
</html>
