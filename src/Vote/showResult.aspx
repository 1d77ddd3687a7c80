<%@ Page Language="C#" AutoEventWireup="true" Inherits="vote.showResult" %>
<!DOCTYPE html>
<html>
<head><title>Result</title></head>
<body><form id="form1" runat="server"></form></body>
</html>
