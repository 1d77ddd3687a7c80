<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.Admin.Vote_Data" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Vote_Data</title></head>
<body>
<form id="form1" runat="server">
  <asp:DropDownList ID="ddl_votesubject" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddl_votesubject_SelectedIndexChanged" />
  from <asp:TextBox ID="txt_dt1" runat="server" /> to <asp:TextBox ID="txt_dt2" runat="server" />
  <asp:Button ID="Button1" runat="server" Text="query" OnClick="Button1_Click" />
  <p>votes: <asp:Label ID="lbl_total" runat="server" /> voters: <asp:Label ID="lbl_people" runat="server" /></p>
  <asp:GridView ID="GridView1" runat="server" />
</form>
</body>
</html>
