<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><title>Vote titles</title></head>
<body><form id="form1" runat="server">
<asp:GridView ID="gvTitles" runat="server" DataSourceID="dsTitles" AutoGenerateColumns="false">
<Columns>
<asp:BoundField DataField="id" HeaderText="id" />
<asp:HyperLinkField DataTextField="title" DataNavigateUrlFields="id" DataNavigateUrlFormatString="AdmEditItems.aspx?id={0}" HeaderText="title" />
<asp:BoundField DataField="voteitems" HeaderText="items" />
<asp:BoundField DataField="answer" HeaderText="answer" />
</Columns>
</asp:GridView>
<asp:SqlDataSource ID="dsTitles" runat="server" ConnectionString="<%$ ConnectionStrings:connectionString %>" SelectCommand="select id, title, voteitems, answer from votetitle order by id" />
</form></body>
</html>
