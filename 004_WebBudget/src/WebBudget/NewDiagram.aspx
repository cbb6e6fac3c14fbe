<%@ Page Language="C#" Inherits="WebBudget.NewDiagram" %>
<%@ Register Assembly="Infragistics.WebUI" Namespace="Infragistics.WebUI.UltraWebChart" TagPrefix="igchart" %>
<html>
<body>
<form id="form1" runat="server">
<asp:DropDownList id="DropDownList1" runat="server">
<asp:ListItem>Год</asp:ListItem>
<asp:ListItem>Полугодие</asp:ListItem>
<asp:ListItem>Квартал</asp:ListItem>
<asp:ListItem>Месяц</asp:ListItem>
</asp:DropDownList>
<asp:Button id="Button1" runat="server" OnClick="Button1_Click" />
<igchart:UltraChart id="UltraChart1" runat="server" />
</form>
</body>
</html>
