<%@ Page Language="C#" AutoEventWireup="true" Inherits="Helpdesk.Admin.Config_Email" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Config_Email</title></head>
<body>
<form id="form1" runat="server">
  <p><input type="checkbox" id="cb_issendmail" runat="server" /> send mail</p>
  <p>user <asp:TextBox ID="txt_username" runat="server" /> password <asp:TextBox ID="txt_pwd" runat="server" /></p>
  <p>SMTP <asp:TextBox ID="txt_smtp" runat="server" /> port <asp:TextBox ID="txt_port" runat="server" /> <input type="checkbox" id="cb_isssl" runat="server" /> SSL</p>
  <p>mail <asp:TextBox ID="txt_mail" runat="server" /> name <asp:TextBox ID="txt_friendlyname" runat="server" /> organizer <asp:TextBox ID="txt_organizer" runat="server" /></p>
  <asp:Button ID="save" runat="server" Text="save" OnClick="save_Click" />
  <p>test to <asp:TextBox ID="txt_testemail" runat="server" /> <asp:Button ID="test" runat="server" Text="send test mail" OnClick="test_Click" /></p>
  <asp:LinkButton ID="lb_switch" runat="server" Text="use Exchange (EWS)" OnClick="lb_switch_Click" />
</form>
</body>
</html>
