<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.Vote.intro_red" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
<asp:FormView ID="fv_detail" runat="server"><ItemTemplate>
<h1><%# Eval("username") %></h1>
<p><%# Eval("dept") %></p>
<img src='<%# Eval("image_big") %>' alt="" />
<div><%# Eval("intro") %></div>
<a href='poll_red.aspx?sid=<%# Eval("sid") %>&id=<%# Eval("id") %>'>投票</a>
</ItemTemplate></asp:FormView>
</form>
</body>
</html>
