<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.Admin.ip_block" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>IP_Block</title></head>
<body>
<form id="form1" runat="server">
  IP <asp:TextBox ID="txt_ip" runat="server" />
  <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="txt_ip" ErrorMessage="IP required" />
  <asp:Button ID="Button1" runat="server" Text="add" OnClick="Button1_Click" />
  <asp:GridView ID="GridView1" runat="server" DataSourceID="SqlDataSource1" />
  <asp:SqlDataSource ID="SqlDataSource1" runat="server" ConnectionString="<%$ ConnectionStrings:connectionString %>"
    SelectCommand="select id, ip from vote_ip_block order by id desc" />
</form>
</body>
</html>
