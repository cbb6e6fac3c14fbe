<%@ Page Language="C#" Inherits="pda_Dictionary" %>
<html>
<body>
<form id="form1" runat="server">
<input type="hidden" id="type" runat="server" />
<input type="hidden" id="Opener" runat="server" />
<input type="hidden" id="pagest" runat="server" />
<input type="hidden" id="varn" runat="server" />
<asp:TextBox id="filt" runat="server" />
<asp:PlaceHolder id="DOC" runat="server" />
<asp:PlaceHolder id="phPaging" runat="server" />
</form>
</body>
</html>
