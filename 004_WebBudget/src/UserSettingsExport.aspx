<%@ Page Language="C#" Inherits="UserSettingsExport" %>
<html>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
