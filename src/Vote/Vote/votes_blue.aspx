<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.Vote.Votes_Red" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
<img src="<%= banner %>" alt="" />
<h1><asp:Literal ID="lt_title" runat="server" /></h1>
<p><asp:Literal ID="lt_s" runat="server" /> - <asp:Literal ID="lt_e" runat="server" /></p>
<p><asp:Label ID="lt_intro" runat="server" /></p>
<asp:Repeater ID="dl_staff" runat="server"><ItemTemplate>
<div><img src='<%# Eval("image_small") %>' alt="" /> <%# Eval("username") %> (<%# Eval("polling") %>)
<a href='intro_red.aspx?sid=<%# Eval("sid") %>&id=<%# Eval("id") %>'>简介</a>
<a href='poll_red.aspx?sid=<%# Eval("sid") %>&id=<%# Eval("id") %>'>投票</a></div>
</ItemTemplate></asp:Repeater>
<p><asp:Label ID="status" runat="server" /></p>
</form>
</body>
</html>
