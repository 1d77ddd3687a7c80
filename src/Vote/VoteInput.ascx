<%@ Control Language="C#" Inherits="vote.VoteInput" %>
<div><asp:Label ID="lblSeq" runat="server" /> <asp:TextBox ID="txtContent" runat="server" /> <asp:TextBox ID="txtLink" runat="server" /> <asp:CheckBox ID="cbRight" runat="server" Text="right" /></div>
