<%@ Page Language="C#" Inherits="WebBudget.ChoiceComplexes" %>
<%@ Register TagPrefix="igtbl" Namespace="Infragistics.WebUI.UltraWebGrid" Assembly="Infragistics.WebUI" %>
<html>
<body>
<form id="form1" runat="server">
<igtbl:UltraWebGrid id="uwg" runat="server" />
<asp:CheckBox id="cbRem" runat="server" />
<asp:Button id="btOk" runat="server" />
</form>
</body>
</html>
