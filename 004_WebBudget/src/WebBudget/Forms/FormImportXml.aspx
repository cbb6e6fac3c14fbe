<%@ Page Language="C#" Inherits="WebBudget.Forms.FormImportXml" %>
<html>
<head id="Head1" runat="server"><title></title></head>
<body>
<form id="formImportXml" runat="server">
<div id="panelDmdFile" runat="server">
<asp:FileUpload id="fileUpload" runat="server" />
<asp:RequiredFieldValidator id="validator" runat="server" ControlToValidate="fileUpload" />
<asp:Button id="ButtonOk" runat="server" OnClick="ButtonOk_Click" />
<asp:Button id="ButtonCancel" runat="server" />
</div>
<asp:Label id="lbInfo" runat="server" />
<input type="hidden" id="pathField" runat="server" />
<input type="hidden" id="otbor" runat="server" />
<input type="hidden" id="documentLink" runat="server" />
<input type="hidden" id="buttGo" runat="server" />
<input type="hidden" id="path" runat="server" />
<input type="hidden" id="mode" runat="server" />
</form>
</body>
</html>
