<%@ Page Language="C#" Inherits="DocumentPrinting.Platezhka" %>
<html>
<body>
<form id="Form1" runat="server">
<asp:Table id="Table2" runat="server" />
</form>
</body>
</html>
