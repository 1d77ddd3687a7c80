<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.Admin.Vote_Lists" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Vote_Lists</title></head>
<body>
<form id="form1" runat="server">
  <asp:ScriptManager ID="ScriptManager1" runat="server" />
  <a href="Vote_New.aspx">new subject</a>
  <asp:UpdatePanel ID="UpdatePanel2" runat="server"><ContentTemplate>
  <asp:TextBox ID="txt_key" runat="server" /> <asp:Button ID="btn_search" runat="server" Text="search" />
  <asp:GridView ID="gv1" runat="server" DataSourceID="sds" AutoGenerateColumns="false" DataKeyNames="id"
    OnRowDataBound="GridView1_RowDataBound" OnRowCommand="GridView1_RowCommand">
    <Columns>
      <asp:TemplateField><ItemTemplate><input type="checkbox" name="hf_ids" value='<%# Eval("id") %>' /></ItemTemplate></asp:TemplateField>
      <asp:BoundField DataField="id" HeaderText="id" />
      <asp:HyperLinkField DataTextField="votename" DataNavigateUrlFields="id" DataNavigateUrlFormatString="Vote_New.aspx?id={0}" HeaderText="subject" />
      <asp:BoundField DataField="starttime" HeaderText="start" DataFormatString="{0:yyyy-MM-dd}" />
      <asp:BoundField DataField="endtime" HeaderText="end" DataFormatString="{0:yyyy-MM-dd}" />
      <asp:BoundField DataField="voteby" HeaderText="vote by" />
      <asp:TemplateField HeaderText="state"><ItemTemplate><asp:Label ID="stat" runat="server" /></ItemTemplate></asp:TemplateField>
      <asp:TemplateField HeaderText="current"><ItemTemplate><asp:ImageButton ID="ImageButton1" runat="server" Width="16" Height="16" BorderWidth="1" AlternateText="set current" CommandName="setcurrent" CommandArgument='<%# Eval("id") %>' /></ItemTemplate></asp:TemplateField>
    </Columns>
  </asp:GridView>
  <asp:LinkButton ID="lb_delete" runat="server" Text="delete ticked" OnClick="lb_delete_Click" OnClientClick="return confirm('delete?')" />
  </ContentTemplate></asp:UpdatePanel>
  <asp:SqlDataSource ID="sds" runat="server" ConnectionString="<%$ ConnectionStrings:connectionString %>"
    SelectCommand="select * from vote_subject where votename like '%'+@key+'%' order by id desc">
    <SelectParameters><asp:ControlParameter Name="key" ControlID="txt_key" PropertyName="Text" ConvertEmptyStringToNull="false" /></SelectParameters>
  </asp:SqlDataSource>
</form>
</body>
</html>
