<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.Vote.Default" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>vote</title></head>
<body><form id="form1" runat="server"></form></body>
</html>
