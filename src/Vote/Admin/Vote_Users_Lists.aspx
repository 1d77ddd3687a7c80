<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.Admin.Vote_Users_Lists" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Vote_Users_Lists</title></head>
<body>
<form id="form1" runat="server">
  <table id="Table1" runat="server"><tr><td>name</td><td>staff code</td><td>dept</td><td>password</td></tr></table>
  <asp:Button ID="btn_add" runat="server" Text="add" OnClick="btn_add_Click" />
  <a href="Vote_Users_Imports.aspx">import</a><br />
  <asp:TextBox ID="txt_key" runat="server" /> <asp:Button ID="btn_search" runat="server" Text="search" />
  <asp:GridView ID="GridView1" runat="server" DataSourceID="SqlDataSource1" AutoGenerateColumns="false">
    <Columns>
      <asp:TemplateField><ItemTemplate><input type="checkbox" name="hf_ids" value='<%# Eval("id") %>' /></ItemTemplate></asp:TemplateField>
      <asp:BoundField DataField="username" HeaderText="name" />
      <asp:BoundField DataField="staffcode" HeaderText="staff code" />
      <asp:BoundField DataField="dept" HeaderText="dept" />
    </Columns>
  </asp:GridView>
  <asp:LinkButton ID="lb_delete" runat="server" Text="delete ticked" OnClick="lb_delete_Click" OnClientClick="return confirm('delete?')" />
  <asp:SqlDataSource ID="SqlDataSource1" runat="server" ConnectionString="<%$ ConnectionStrings:connectionString %>"
    SelectCommand="select id, username, staffcode, dept from vote_users where username like '%'+@key+'%' or staffcode like '%'+@key+'%' or dept like '%'+@key+'%' order by id desc">
    <SelectParameters><asp:ControlParameter Name="key" ControlID="txt_key" PropertyName="Text" ConvertEmptyStringToNull="false" /></SelectParameters>
  </asp:SqlDataSource>
</form>
</body>
</html>
