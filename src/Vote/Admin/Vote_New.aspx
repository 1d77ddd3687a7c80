<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.Admin.Vote_New" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Vote_New</title></head>
<body>
<form id="form1" runat="server">
  name <asp:TextBox ID="txt_votename" runat="server" />
  <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="txt_votename" ErrorMessage="name required" /><br />
  start <asp:TextBox ID="txt_start" runat="server" />
  <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="txt_start" ErrorMessage="start required" /><br />
  end <asp:TextBox ID="txt_end" runat="server" />
  <asp:RequiredFieldValidator ID="RequiredFieldValidator3" runat="server" ControlToValidate="txt_end" ErrorMessage="end required" /><br />
  votes per voter <asp:TextBox ID="txt_counts" runat="server" Text="0" /><br />
  max per person <asp:TextBox ID="txt_maxperperson" runat="server" Text="0" /><br />
  vote by <select id="voteby"><option>votebyloginname</option><option>votebyusername</option><option>votebyip</option><option>cookie</option></select><br />
  theme <select id="theme"><option>red</option><option>blue</option></select><br />
  banner <asp:TextBox ID="txt_banner" runat="server" /> banner2 <input id="banner2" /><br />
  show title <select id="isshowtitle"><option value="1">yes</option><option value="0">no</option></select><br />
  rules <asp:TextBox ID="txt_law" runat="server" TextMode="MultiLine" /><br />
  <asp:PlaceHolder ID="ph_add" runat="server" Visible="false"><input type="button" value="add" onclick="save('add')" /></asp:PlaceHolder>
  <asp:PlaceHolder ID="ph_edit1" runat="server" Visible="false"><input type="button" value="save" onclick="save('update')" /></asp:PlaceHolder>
</form>
<script>
var boxes = { votename: 'txt_votename', starttime: 'txt_start', endtime: 'txt_end', counts: 'txt_counts', maxperperson: 'txt_maxperperson',
  banner: 'txt_banner', law: 'txt_law', voteby: 'voteby', theme: 'theme', banner2: 'banner2', isshowtitle: 'isshowtitle' };
function box(k) { return document.getElementById(boxes[k]); }
function save(t) {
  if (typeof Page_ClientValidate == 'function' && !Page_ClientValidate()) return;
  var q = 't=' + t + '&id=<%= HttpUtility.JavaScriptStringEncode(id) %>';
  for (var k in boxes) q += '&' + k + '=' + encodeURIComponent(box(k).value);
  var x = new XMLHttpRequest();
  x.open('POST', 'ajax/vote_new.aspx');
  x.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
  x.onload = function () { location.href = 'Vote_Lists.aspx'; };
  x.send(q);
}
</script>
<asp:PlaceHolder ID="ph_edit2" runat="server" Visible="false"><script>
var x = new XMLHttpRequest();
x.open('GET', 'ajax/vote_new.aspx?t=get&id=<%= HttpUtility.JavaScriptStringEncode(id) %>');
x.onload = function () {
  var r = JSON.parse(x.responseText)[0]; r.starttime = r.start1; r.endtime = r.end1;
  for (var k in boxes) if (r[k] != null) box(k).value = r[k];
};
x.send();
</script></asp:PlaceHolder>
</body>
</html>
