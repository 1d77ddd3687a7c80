<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.Admin.Vote_Reporting" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Vote_Reporting</title></head>
<body>
<form id="form1" runat="server">
  <asp:DropDownList ID="ddl_votesubject" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddl_votesubject_SelectedIndexChanged" />
  <p>votes: <asp:Label ID="lbl_total" runat="server" /> entitled: <asp:Label ID="lbl_totalpeople" runat="server" />
    voted: <asp:Label ID="lbl_people" runat="server" /> not voted: <asp:Label ID="lbl_unvotepeople" runat="server" /></p>
  <asp:SqlDataSource ID="SqlDataSource1" runat="server" ConnectionString="<%$ ConnectionStrings:connectionString %>"
    SelectCommand="select u.username, u.staffcode, u.dept from vote_users u inner join vote_subjects_users s on s.uid=u.id where s.sid=@sid and not exists(select * from vote_votingdetail d where d.sid=s.sid and d.votekey=u.staffcode) order by u.id">
    <SelectParameters><asp:ControlParameter Name="sid" ControlID="ddl_votesubject" PropertyName="SelectedValue" Type="Int32" DefaultValue="0" /></SelectParameters>
  </asp:SqlDataSource>
  <asp:GridView ID="GridView1" runat="server" DataSourceID="SqlDataSource1" />
</form>
</body>
</html>
