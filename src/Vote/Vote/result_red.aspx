<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.Vote.Result_Red" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
<img src="<%= banner %>" alt="" />
<h1><asp:Literal ID="lt_title" runat="server" /></h1>
<table>
<asp:Repeater ID="dl_lists" runat="server"><ItemTemplate>
<tr><td><img src='<%# Eval("image_small") %>' alt="" /></td><td><%# Eval("username") %></td><td><%# Eval("polling") %></td></tr>
</ItemTemplate></asp:Repeater>
</table>
</form>
</body>
</html>
