<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.Admin.Vote_Users_Imports" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Vote_Users_Imports</title></head>
<body>
<form id="form1" runat="server" enctype="multipart/form-data">
  Excel file (.xlsx or .xls; first row: 姓名, 员工号, 部门, 密码) <asp:FileUpload ID="fudExcel" runat="server" /><br />
  <asp:CheckBox ID="cb_del" runat="server" Text="empty the voters first" /><br />
  <asp:Button ID="Button1" runat="server" Text="import" OnClick="btnUpload_Click" />
  <a href="Vote_Users_Lists.aspx">voters</a>
</form>
</body>
</html>
