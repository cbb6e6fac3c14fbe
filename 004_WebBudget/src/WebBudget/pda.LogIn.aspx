<%@ Page Language="C#" Inherits="WebBudget.Pda_LogIn" %>
<html>
<head><title><asp:Literal id="pageTitle" runat="server" /></title></head>
<body>
<form id="WebBudgetAuth" runat="server">
<input type="hidden" id="ScrWidth" runat="server" />
<input type="hidden" id="ScrHeight" runat="server" />
<% ServerUrl.Value = Request.Url.GetLeftPart(UriPartial.Authority) + Request.ApplicationPath.TrimEnd('/') + "/"; %>
<input type="hidden" id="ServerUrl" runat="server" />
<input type="hidden" id="Browser" runat="server" />
<asp:TextBox id="tbUser" runat="server" />
<asp:TextBox id="tbPassword" runat="server" />
<asp:Button id="btOk" runat="server" />
<asp:Literal id="lbInfo" runat="server" />
</form>
</body>
</html>
