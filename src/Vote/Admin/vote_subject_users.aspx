<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.Admin.VoteUserBySid" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>vote_subject_users</title></head>
<body>
<form id="form1" runat="server">
  name <asp:TextBox ID="txt_username" runat="server" /> dept <asp:TextBox ID="txt_dept" runat="server" />
  <asp:Button ID="btn_search" runat="server" Text="search" />
  <a href="Vote_addvoteuser.aspx?sid=<%= Server.UrlEncode(Request["sid"]) %>">add voters</a>
  <asp:ListView ID="lv_lists" runat="server" DataSourceID="SqlDataSource1" DataKeyNames="id">
    <LayoutTemplate><table><tr><th>name</th><th>staff code</th><th>dept</th></tr><tr id="itemPlaceholder" runat="server" /></table></LayoutTemplate>
    <ItemTemplate><tr><td><%# Eval("username") %></td><td><%# Eval("staffcode") %></td><td><%# Eval("dept") %></td></tr></ItemTemplate>
    <EmptyDataTemplate>no voters</EmptyDataTemplate>
  </asp:ListView>
  <asp:DataPager ID="DataPager1" runat="server" PagedControlID="lv_lists" PageSize="20"><Fields><asp:NumericPagerField /></Fields></asp:DataPager>
  <asp:SqlDataSource ID="SqlDataSource1" runat="server" ConnectionString="<%$ ConnectionStrings:connectionString %>"
    SelectCommand="select u.id, u.username, u.staffcode, u.dept from vote_users u inner join vote_subjects_users s on s.uid=u.id where s.sid=@sid and u.username like '%'+@username+'%' and u.dept like '%'+@dept+'%' order by u.id">
    <SelectParameters>
      <asp:QueryStringParameter Name="sid" QueryStringField="sid" Type="Int32" DefaultValue="0" />
      <asp:ControlParameter Name="username" ControlID="txt_username" PropertyName="Text" ConvertEmptyStringToNull="false" />
      <asp:ControlParameter Name="dept" ControlID="txt_dept" PropertyName="Text" ConvertEmptyStringToNull="false" />
    </SelectParameters>
  </asp:SqlDataSource>
</form>
</body>
</html>
