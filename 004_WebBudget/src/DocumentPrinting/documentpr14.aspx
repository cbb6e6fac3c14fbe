<%@ Page Language="C#" Inherits="DocumentPrinting.check" %>
<html>
<body>
<form id="Form1" runat="server">
<asp:Table id="Table2" runat="server">
<asp:TableRow><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /></asp:TableRow>
<asp:TableRow><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /></asp:TableRow>
<asp:TableRow><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /></asp:TableRow>
<asp:TableRow><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /></asp:TableRow>
<asp:TableRow><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /></asp:TableRow>
<asp:TableRow><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /></asp:TableRow>
<asp:TableRow><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /></asp:TableRow>
<asp:TableRow><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /></asp:TableRow>
<asp:TableRow><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /></asp:TableRow>
<asp:TableRow><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /></asp:TableRow>
<asp:TableRow><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /></asp:TableRow>
<asp:TableRow><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /></asp:TableRow>
<asp:TableRow><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /></asp:TableRow>
<asp:TableRow><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /></asp:TableRow>
<asp:TableRow><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /></asp:TableRow>
<asp:TableRow><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /></asp:TableRow>
<asp:TableRow><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /></asp:TableRow>
<asp:TableRow><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /></asp:TableRow>
<asp:TableRow><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /></asp:TableRow>
<asp:TableRow><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /></asp:TableRow>
<asp:TableRow><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /></asp:TableRow>
<asp:TableRow><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /></asp:TableRow>
<asp:TableRow><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /></asp:TableRow>
<asp:TableRow><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /></asp:TableRow>
<asp:TableRow><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /></asp:TableRow>
<asp:TableRow><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /></asp:TableRow>
<asp:TableRow><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /></asp:TableRow>
<asp:TableRow><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /><asp:TableCell /></asp:TableRow>
</asp:Table>
</form>
</body>
</html>
