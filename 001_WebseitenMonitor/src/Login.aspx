<%@ Page Language="C#" AutoEventWireup="false" Inherits="WebseitenMonitor.Login" %>
<html>
<head><title>WebseitenMonitor - Anmeldung</title></head>
<body>
<form runat="server">
<h3>WebseitenMonitor: Anmeldung</h3>
<table>
	<tr><td>Benutzername:</td><td><asp:TextBox ID="UsernameBox" runat="server" /></td></tr>
	<tr><td>Passwort:</td><td><asp:TextBox ID="PasswordBox" TextMode="Password" runat="server" /></td></tr>
	<tr><td></td><td><asp:Button ID="LoginButton" Text="Anmelden" OnClick="OnLogIn" runat="server" /></td></tr>
</table>
<p><asp:Label ID="Output" runat="server" /></p>
</form>
</body>
</html>
