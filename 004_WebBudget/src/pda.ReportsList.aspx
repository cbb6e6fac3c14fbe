<%@ Page Language="C#" Inherits="pda_ReportsList" %>
<html>
<body>
<form id="form1" runat="server">
<asp:HyperLink id="hlBack" runat="server" />
<asp:PlaceHolder id="DOC" runat="server" />
</form>
</body>
</html>
