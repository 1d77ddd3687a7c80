<%@ Page Language="C#" AutoEventWireup="true" ValidateRequest="false" Inherits="Vote.Admin.Vote_Candidate_New" %>
<%@ Register TagPrefix="dc" Namespace="Dotnet.Controls" Assembly="Dotnet.Controls" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Vote_Candidate_New</title></head>
<body>
<form id="form1" runat="server">
  subject <asp:DropDownList ID="ddl_subject" runat="server" />
  <asp:RequiredFieldValidator ID="f1" runat="server" ControlToValidate="ddl_subject" ErrorMessage="subject required" /><br />
  name <asp:TextBox ID="username" runat="server" />
  <asp:RequiredFieldValidator ID="RequiredEnName" runat="server" ControlToValidate="username" ErrorMessage="name required" /><br />
  dept <asp:TextBox ID="dept" runat="server" /> <asp:Literal ID="lt_dept" runat="server" />
  <asp:RequiredFieldValidator ID="Requiredfieldvalidator1" runat="server" ControlToValidate="dept" ErrorMessage="dept required" /><br />
  staff code <asp:TextBox ID="staffcode" runat="server" /><br />
  small picture <input value="<%= HttpUtility.HtmlAttributeEncode(fm.Value) %>" onchange="document.getElementById('fm').value=this.value" />
  big picture <input value="<%= HttpUtility.HtmlAttributeEncode(fm2.Value) %>" onchange="document.getElementById('fm2').value=this.value" />
  <asp:HiddenField ID="fm" runat="server" /><asp:HiddenField ID="fm2" runat="server" /><br />
  intro <dc:HtmlEdit ID="intro" runat="server" /><br />
  <div id="div_add" runat="server" visible="false"><asp:Button ID="btn_add" runat="server" Text="add" OnClick="btn_add_Click" /></div>
  <div id="div_update" runat="server" visible="false">
    <asp:Button ID="btn_update" runat="server" Text="save" OnClick="btn_update_Click" />
    <asp:Button ID="deleteButton" runat="server" Text="delete" OnClick="DeleteBtn_Click" CausesValidation="false" OnClientClick="return confirm('delete?')" />
  </div>
</form>
</body>
</html>
