<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.Admin.Vote_Candidate_Lists" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Vote_Candidate_Lists</title>
<script>function move(a) { var x = new XMLHttpRequest(); x.open('GET', a.href, false); x.send(); location.reload(); return false; }</script></head>
<body>
<form id="form1" runat="server">
  subject <asp:DropDownList ID="ddl_subject" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddl_subject_SelectedIndexChanged" />
  <a href="Vote_Candidate_New.aspx">new candidate</a>
  <table>
  <asp:Repeater ID="rpt_lists" runat="server">
    <HeaderTemplate><tr><th>name</th><th>staff code</th><th>dept</th><th>votes</th><th>order</th><th></th></tr></HeaderTemplate>
    <ItemTemplate><tr><td><a href='Vote_Candidate_New.aspx?id=<%# Eval("id") %>'><%# Eval("username") %></a></td><td><%# Eval("staffcode") %></td>
      <td><%# Eval("dept") %></td><td><%# Eval("polling") %></td><td><%# Eval("orderid") %></td>
      <td><a href='Vote_Candidate_Lists.aspx?t=up&amp;sid=<%# Eval("sid") %>&amp;id=<%# Eval("id") %>' onclick="return move(this)">up</a>
        <a href='Vote_Candidate_Lists.aspx?t=down&amp;sid=<%# Eval("sid") %>&amp;id=<%# Eval("id") %>' onclick="return move(this)">down</a></td></tr></ItemTemplate>
  </asp:Repeater>
  </table>
</form>
</body>
</html>
