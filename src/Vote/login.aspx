<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.login" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>登录</title></head>
<body>
<form id="form1" runat="server">
员工号 <asp:TextBox ID="txt_staffcode" runat="server" />
密码 <asp:TextBox ID="txt_pwd" runat="server" TextMode="Password" />
<asp:Button ID="btn_login" runat="server" Text="登录" OnClick="btn_login_Click" />
</form>
</body>
</html>
