<%@ Page Language="C#" %>
<%@ Register TagPrefix="poll" Namespace="Microsoft" Assembly="Microsoft" %>
<!DOCTYPE html>
<html>
<head><title>Poll</title></head>
<body><form id="form1" runat="server">
<poll:Vote ID="poll1" runat="server" Path="poll.xml" ButtonText="Vote" BarForeColor="Green" QuestionStyle-Font-Bold="true" />
</form></body>
</html>
