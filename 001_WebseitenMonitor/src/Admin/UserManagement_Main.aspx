<%@ Page Language="C#" AutoEventWireup="false" Inherits="WebseitenMonitor.Admin.UserManagement_Main" %>
<html>
<head><title>WebseitenMonitor - Benutzerverwaltung</title></head>
<body>
<form runat="server">
<h3>Benutzerverwaltung</h3>
<p><asp:Button ID="LogoutButton" Text="Abmelden" OnClick="LogoutClicked" CausesValidation="false" runat="server" /></p>
<table>
	<tr>
		<td>Benutzer:</td>
		<td><asp:DropDownList ID="UserList" runat="server" /></td>
		<td>
			<asp:Button ID="NewUserButton" Text="Neu" OnClick="NewUserButtonClicked" runat="server" />
			<asp:Button ID="EditUserButton" Text="Bearbeiten" OnClick="EditUserButtonClicked" runat="server" />
			<asp:Button ID="DeleteUserButton" Text="Löschen" OnClick="DeleteUserButtonClicked" runat="server" />
		</td>
	</tr>
	<tr>
		<td>Administratoren:</td>
		<td><asp:DropDownList ID="AdminList" runat="server" /></td>
		<td>
			<asp:Button ID="NewAdminButton" Text="Neu" OnClick="NewAdminButtonClicked" runat="server" />
			<asp:Button ID="EditAdminButton" Text="Bearbeiten" OnClick="EditAdminButtonClicked" runat="server" />
			<asp:Button ID="DeleteAdminButton" Text="Löschen" OnClick="DeleteAdminButtonClicked" runat="server" />
		</td>
	</tr>
</table>
<p><asp:Label ID="ErrorLabel" ForeColor="Red" runat="server" /></p>
</form>
</body>
</html>
