<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.Admin.ip_fx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>ip_fx</title></head>
<body>
<form id="form1" runat="server">
  <asp:DropDownList ID="ddl_votesubject" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddl_votesubject_SelectedIndexChanged" />
  IP <asp:TextBox ID="txt_ip" runat="server" />
  from <asp:TextBox ID="txt_dt1" runat="server" /> to <asp:TextBox ID="txt_dt2" runat="server" />
  <asp:Button ID="Button1" runat="server" Text="query" OnClick="Button1_Click" />
  <asp:Button ID="btn_gen_pro" runat="server" Text="fill province" OnClick="btn_gen_pro_Click" />
  <asp:GridView ID="gv_list" runat="server" AllowPaging="true" PageSize="50" OnPageIndexChanging="gv_list_PageIndexChanging" />
</form>
</body>
</html>
