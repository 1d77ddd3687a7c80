<%@ Page Language="C#" AutoEventWireup="false" Inherits="vote.AdmEditItems" %>
<!DOCTYPE html>
<html>
<head><title>Edit items</title></head>
<body><form id="form1" runat="server">
<asp:PlaceHolder ID="ph" runat="server" />
Items: <asp:DropDownList ID="ddlItems" runat="server" />
<asp:Button ID="btnAdd" runat="server" Text="Add" /> <asp:Button ID="btnDel" runat="server" Text="Delete" /> <asp:Button ID="btnOK" runat="server" Text="OK" />
</form></body>
</html>
