<%@ Page Language="C#" Inherits="SaveLoadDocs.doc_eod_save" %>
<html>
<body>
<form id="Form1" runat="server">
<asp:Label id="lbInfo" runat="server" />
<asp:HyperLink id="hlDownLoad" runat="server" />
<asp:Label id="lbObj" runat="server" />
</form>
</body>
</html>
