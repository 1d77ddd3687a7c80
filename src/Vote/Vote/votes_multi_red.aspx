<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.Vote.Votes_Multi_Red" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
<script>
function vote() {
  var ids = '', n = 0, max = parseInt('<%= MAX %>') || 0, c = document.getElementsByName('hf_ids');
  for (var i = 0; i < c.length; i++) if (c[i].checked) { ids += c[i].value + ';'; n++; }
  if (n == 0) { alert('请选择候选人'); return false; }
  if (max > 0 && n > max) { alert('最多只能选择' + max + '个候选人'); return false; }
  location.href = 'Poll_M.aspx?sid=<%= sid %>&ids=' + ids;
  return false;
}
</script>
<img src="<%= banner %>" alt="" />
<h1><asp:Literal ID="lt_title" runat="server" /></h1>
<p><asp:Literal ID="lt_s" runat="server" /> - <asp:Literal ID="lt_e" runat="server" /></p>
<p><asp:Label ID="lt_intro" runat="server" /> <asp:Label ID="Label1" runat="server" /></p>
<asp:PlaceHolder ID="pnl_vote2" runat="server"><p>最多选择 <%= MAX %> 个候选人</p></asp:PlaceHolder>
<asp:PlaceHolder ID="pnl_voted2" runat="server"><p>您已经投过票了</p></asp:PlaceHolder>
<asp:Repeater ID="dl_staff" runat="server"><ItemTemplate>
<div><label><input type="checkbox" name="hf_ids" value='<%# Eval("id") %>' /> <img src='<%# Eval("image_small") %>' alt="" /> <%# Eval("username") %></label>
<a href='intro_red.aspx?sid=<%# Eval("sid") %>&id=<%# Eval("id") %>'>简介</a></div>
</ItemTemplate></asp:Repeater>
<asp:PlaceHolder ID="pnl_vote" runat="server"><button type="button" onclick="return vote()">投票</button></asp:PlaceHolder>
<asp:PlaceHolder ID="pnl_voted" runat="server"><a href='result_red.aspx?sid=<%= sid %>'>查看结果</a></asp:PlaceHolder>
<p><asp:Label ID="status" runat="server" /></p>
</form>
</body>
</html>
