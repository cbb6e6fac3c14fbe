<%@ Page Language="C#" Inherits="WebBudget.Forms.FormUploadDocument" %>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
<asp:Label id="fUL" runat="server" />
<asp:FileUpload id="fileUpload" runat="server" />
<asp:Label id="fUL1" runat="server" />
<asp:FileUpload id="fileUpload1" runat="server" Visible="false" />
<asp:Label id="fUL2" runat="server" />
<asp:FileUpload id="fileUpload2" runat="server" Visible="false" />
<asp:Button id="btUpload" runat="server" OnClick="btUpload_Click" />
<asp:Label id="lbInfo" runat="server" />
</form>
</body>
</html>
