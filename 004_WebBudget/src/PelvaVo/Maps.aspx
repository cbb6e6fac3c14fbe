<%@ Page Language="C#" Inherits="PelvaVo.Maps" %>
<html>
<body>
<form id="Form1" runat="server">
<asp:Label id="lbDate" runat="server" />
<asp:ImageButton id="btSet" runat="server" />
<asp:ImageButton id="btHome" runat="server" />
<asp:Label id="lbDocumentName" runat="server" />
<asp:Image id="Map" runat="server" />
<asp:Label id="KoordXY" runat="server" />
<asp:HyperLink id="HyperLink3" runat="server" />
<asp:HyperLink id="HyperLink4" runat="server" />
</form>
</body>
</html>
