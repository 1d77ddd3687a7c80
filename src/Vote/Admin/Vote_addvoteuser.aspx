<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.Admin.Vote_addvoteuser" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Vote_addvoteuser</title>
<script>function add(a) { var x = new XMLHttpRequest(); x.open('GET', a.href, false); x.send(); a.innerHTML = 'added'; return false; }</script></head>
<body>
<form id="form1" runat="server">
  name <asp:TextBox ID="txt_username" runat="server" /> dept <asp:TextBox ID="txt_dept" runat="server" />
  <asp:Button ID="btn_search" runat="server" Text="search" />
  <a href="vote_subject_users.aspx?sid=<%= Server.UrlEncode(Request["sid"]) %>">voters of the subject</a>
  <asp:ListView ID="ListView1" runat="server" DataSourceID="SqlDataSource1" DataKeyNames="id">
    <LayoutTemplate><table><tr><th>name</th><th>staff code</th><th>dept</th><th></th></tr><tr id="itemPlaceholder" runat="server" /></table></LayoutTemplate>
    <ItemTemplate><tr><td><%# Eval("username") %></td><td><%# Eval("staffcode") %></td><td><%# Eval("dept") %></td>
      <td><a href='Vote_addvoteuser.aspx?t=add&amp;sid=<%# Server.UrlEncode(Request["sid"]) %>&amp;uid=<%# Eval("id") %>' onclick="return add(this)">add</a></td></tr></ItemTemplate>
    <EmptyDataTemplate>no users</EmptyDataTemplate>
  </asp:ListView>
  <asp:DataPager ID="DataPager1" runat="server" PagedControlID="ListView1" PageSize="20"><Fields><asp:NumericPagerField /></Fields></asp:DataPager>
  <asp:SqlDataSource ID="SqlDataSource1" runat="server" ConnectionString="<%$ ConnectionStrings:connectionString %>"
    SelectCommand="select id, username, staffcode, dept from vote_users where username like '%'+@username+'%' and dept like '%'+@dept+'%' order by id">
    <SelectParameters>
      <asp:ControlParameter Name="username" ControlID="txt_username" PropertyName="Text" ConvertEmptyStringToNull="false" />
      <asp:ControlParameter Name="dept" ControlID="txt_dept" PropertyName="Text" ConvertEmptyStringToNull="false" />
    </SelectParameters>
  </asp:SqlDataSource>
</form>
</body>
</html>
