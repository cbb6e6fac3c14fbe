<%@ Page Language="C#" Inherits="ReportMaker.Report" %>
<html>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>
