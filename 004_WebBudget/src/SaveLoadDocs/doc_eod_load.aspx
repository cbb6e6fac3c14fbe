<%@ Page Language="C#" Inherits="SaveLoadDocs.doc_eod_load" %>
<html>
<body>
<form id="Save" runat="server" enctype="multipart/form-data">
<input type="file" id="UploadedFile" runat="server" />
<asp:RequiredFieldValidator id="ReqValid" runat="server" ControlToValidate="UploadedFile" />
<asp:Label id="lbInfo" runat="server" />
<asp:Button id="btnSave" runat="server" OnClick="btnSave_Click" />
</form>
</body>
</html>
