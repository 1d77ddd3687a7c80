<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.Admin.Vote_ViewDetail" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Vote_ViewDetail</title></head>
<body>
<form id="form1" runat="server">
  <asp:GridView ID="GridView1" runat="server" DataSourceID="SqlDataSource1" AllowPaging="true" PageSize="50" />
  <asp:SqlDataSource ID="SqlDataSource1" runat="server" ConnectionString="<%$ ConnectionStrings:connectionString %>"
    SelectCommand="select id, candidatename, votekey, voteip, votedate, username, staffcode, dept, province from vote_votingdetail where sid=@sid order by id desc">
    <SelectParameters><asp:QueryStringParameter Name="sid" QueryStringField="sid" Type="Int32" DefaultValue="0" /></SelectParameters>
  </asp:SqlDataSource>
</form>
</body>
</html>
