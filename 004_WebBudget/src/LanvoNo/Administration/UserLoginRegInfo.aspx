<%@ Page Language="C#" Inherits="LanvoNo.Administration.UserLoginRegInfo" %>
<html>
<head><title id="pageTitle" runat="server"></title></head>
<body>
<form id="formUserRegInfo" runat="server">
<div id="dataform" runat="server">
<asp:Table id="Table1" runat="server" />
</div>
<asp:Button id="btnGenFile" runat="server" />
<div id="Div1" runat="server"><asp:Button id="btnAuth" runat="server" /></div>
<div id="Div2" runat="server"></div>
<div id="nonregister" runat="server"><asp:Button id="btnSetLogin" runat="server" /></div>
<div id="noncorrect" runat="server"><asp:Button id="btnSetProblem" runat="server" /></div>
<div id="deleteUser" runat="server"><asp:Button id="btnDeleteUser" runat="server" /></div>
<div id="deletelogin" runat="server"><asp:Button id="btnDeleteLogin" runat="server" /></div>
<div id="stopregister" runat="server"><asp:Button id="btnStopRegister" runat="server" /></div>
<div id="startregister" runat="server"><asp:Button id="btnStartRegister" runat="server" /></div>
<input type="hidden" id="sign" runat="server" />
<input type="hidden" id="signString" runat="server" />
<input type="hidden" id="pwd" runat="server" />
<input type="hidden" id="link" runat="server" />
<input type="hidden" id="status" runat="server" />
<input type="hidden" id="opType" runat="server" />
<input type="hidden" id="mode" runat="server" />
<input type="hidden" id="basecorrlink" runat="server" />
<input type="hidden" id="pravformlink" runat="server" />
</form>
</body>
</html>
