<%@ Page Language="C#" AutoEventWireup="false" Inherits="WebseitenMonitor.User.UserDefinedMessageObservationDetail" %>
<html>
<head><title>Beobachtungskanal - Benutzerdefinierte Meldung</title></head>
<body>
<form runat="server">
<h3>Beobachtungskanal: Benutzerdefinierte Meldung</h3>
<table>
	<tr><td>Name:</td><td><asp:Label ID="NameLabel" runat="server" /></td></tr>
	<tr><td>Url:</td><td><asp:Label ID="UrlLabel" runat="server" /></td></tr>
	<tr><td>Letzte &Uuml;berpr&uuml;fung:</td><td><asp:Label ID="DateLabel" runat="server" /></td></tr>
	<tr><td>Zustand:</td><td><asp:Label ID="ChangeStateLabel" runat="server" /></td></tr>
</table>
<p>
	<asp:Button ID="CheckButton" Text="Prüfen" OnClick="CheckButtonClicked" runat="server" />
	<asp:Button ID="SettingsButton" Text="Einstellungen" OnClick="SettingsButtonClicked" runat="server" />
	<asp:Button ID="DeleteButton" Text="Löschen" OnClick="DeleteButtonClicked" runat="server" />
</p>
<asp:Panel ID="ResultTextPanel" runat="server">
	<h4>Ergebnis</h4>
	<p><asp:Label ID="ResultStateLabel" runat="server" /></p>
	<asp:Label ID="ResultTextLabel" runat="server" />
</asp:Panel>
</form>
</body>
</html>
