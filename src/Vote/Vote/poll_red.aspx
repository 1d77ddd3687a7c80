<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.Vote.Poll_Red" %>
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
<table>
<tr><td><asp:Label ID="staffList" runat="server" Text="候选人" /></td><td><asp:DropDownList ID="staffs" runat="server" /></td></tr>
<tr id="tr_user" runat="server"><td><asp:Label ID="lbl_label1name" runat="server" /></td><td><asp:TextBox ID="txt_label1value" runat="server" /></td></tr>
<tr id="tr_pwd" runat="server"><td><asp:Label ID="lbl_label2name" runat="server" /></td><td><asp:TextBox ID="txt_label2value" runat="server" TextMode="Password" /> <asp:Label ID="passwordLab" runat="server" /></td></tr>
</table>
<asp:LinkButton ID="pollBtn" runat="server" Text="投票" OnClick="pollBtn_Click" />
</form>
</body>
</html>
