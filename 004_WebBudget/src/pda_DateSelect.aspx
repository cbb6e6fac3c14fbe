<%@ Page Language="C#" Inherits="pda_DateSelect" %>
<html>
<body>
<form id="form1" runat="server">
<asp:Calendar id="Calendar1" runat="server" OnSelectionChanged="Calendar1_SelectionChanged" />
<input type="hidden" id="Opener" runat="server" />
</form>
</body>
</html>
