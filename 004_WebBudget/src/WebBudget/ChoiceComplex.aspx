<%@ Page Language="C#" Inherits="WebBudget.ChoiceComplex" %>
<html>
<body>
<form id="form1" runat="server">
<asp:Panel id="pnContainer" runat="server" />
</form>
</body>
</html>
