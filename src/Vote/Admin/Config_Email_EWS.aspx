<%@ Page Language="C#" AutoEventWireup="true" Inherits="Helpdesk.Admin.Config_Email_EWS" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Config_Email_EWS</title></head>
<body>
<form id="form1" runat="server">
  <asp:LinkButton ID="lb_switch" runat="server" Text="use SMTP" OnClick="lb_switch_Click" />
</form>
</body>
</html>
