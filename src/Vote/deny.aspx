<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.deny" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>deny</title></head>
<body><form id="form1" runat="server"></form></body>
</html>
