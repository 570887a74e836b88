<%@ Page Language="C#" AutoEventWireup="false" Inherits="WebseitenMonitor.User.Header" %>
<html>
<head><title>WebseitenMonitor</title>
<% if (LogOutClicked) { %><script type="text/javascript">top.location.href = '../Login.aspx';</script><% } %>
</head>
<body>
<form runat="server">
<b>WebseitenMonitor</b> &nbsp; Angemeldet: <asp:Label ID="UserNameLabel" runat="server" />
&nbsp; <asp:Button ID="LogoutButton" Text="Abmelden" OnClick="OnLogOut" CausesValidation="false" runat="server" />
</form>
</body>
</html>
