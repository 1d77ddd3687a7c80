<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.UpdateVideo" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>UpdateVideo</title></head>
<body><form id="form1" runat="server"></form></body>
</html>
