<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.Vote.Poll_M" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>投票</title></head>
<body>
<form id="form1" runat="server">
<asp:HiddenField ID="hf_voteby" runat="server" />
<asp:HiddenField ID="hf_counts" runat="server" />
<asp:HiddenField ID="hf_maxperson" runat="server" />
<asp:HiddenField ID="hf_cookie_times" runat="server" />
<asp:HiddenField ID="hf_cookie_ulists" runat="server" />
<asp:Label ID="staffList" runat="server" />
<table>
<tr id="tr_user" runat="server"><td><asp:Label ID="lbl_label1name" runat="server" Text="IP地址" /></td><td><asp:TextBox ID="txt_ip" runat="server" Enabled="false" /><asp:TextBox ID="txt_label1value" runat="server" Visible="false" /></td></tr>
<tr id="tr_pwd" runat="server" visible="false"><td><asp:Label ID="lbl_label2name" runat="server" /></td><td><asp:TextBox ID="txt_label2value" runat="server" /> <asp:Label ID="passwordLab" runat="server" /></td></tr>
<tr><td>验证码</td><td><input type="text" id="VerifyCode" runat="server" /> <img src="GetCode.aspx" alt="" onclick="this.src='GetCode.aspx?'+Math.random()" /></td></tr>
</table>
<asp:LinkButton ID="pollBtn" runat="server" Text="投票" OnClick="pollBtn_Click" />
</form>
</body>
</html>
