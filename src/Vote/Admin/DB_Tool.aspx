<%@ Page Language="C#" AutoEventWireup="true" Inherits="Helpdesk.Admin.DB_Tool" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>DB_Tool</title></head>
<body>
<form id="form1" runat="server">
  <asp:Button ID="btn_install" runat="server" Text="install" OnClick="btn_install_ext_Click" />
  <asp:Button ID="btn_del" runat="server" Text="clear data" OnClick="btn_del_ext_Click" />
  <asp:Button ID="btn_back" runat="server" Text="backup" OnClick="btn_back_ext_Click" />
  <asp:Button ID="btn_clear" runat="server" Text="clear temp" OnClick="btn_clear_ext_Click" />
</form>
</body>
</html>
