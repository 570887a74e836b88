<%@ Page Language="C#" AutoEventWireup="false" Inherits="WebseitenMonitor.Admin.UserManagement_EditUser" %>
<html>
<head><title>WebseitenMonitor - Benutzer bearbeiten</title></head>
<body>
<form runat="server">
<h3>Benutzer bearbeiten</h3>
<p><asp:Button ID="LogoutButton" Text="Abmelden" OnClick="LogoutClicked" CausesValidation="false" runat="server" /></p>
<table>
	<tr><td>Id:</td><td><asp:Label ID="IdLabel" runat="server" /></td></tr>
	<tr>
		<td>Benutzername:</td>
		<td>
			<asp:TextBox ID="NameTextBox" runat="server" />
			<asp:RequiredFieldValidator ID="NameRequiredFieldValidator" ControlToValidate="NameTextBox" Display="Dynamic" ErrorMessage="Es muss ein Benutzername angegeben werden!" runat="server" />
			<asp:CustomValidator ID="NameCustomValidator" ControlToValidate="NameTextBox" OnServerValidate="ValidateName" Display="Dynamic" runat="server" />
		</td>
	</tr>
	<tr>
		<td>Passwort:</td>
		<td>
			<asp:TextBox ID="PasswdTextBox" TextMode="Password" runat="server" />
			<asp:RequiredFieldValidator ID="PasswdRequiredFieldValidator" ControlToValidate="PasswdTextBox" Display="Dynamic" ErrorMessage="Es muss ein Passwort angegeben werden!" runat="server" />
			<asp:CustomValidator ID="PasswdCustomValidator" ControlToValidate="PasswdTextBox" OnServerValidate="ValidatePasswd" Display="Dynamic" runat="server" />
		</td>
	</tr>
	<tr><td>Passwort (Wiederholung):</td><td><asp:TextBox ID="PasswdConfirmTextBox" TextMode="Password" runat="server" /></td></tr>
</table>
<p>
	<asp:Button ID="ChangeButton" Text="Ändern" OnClick="ChangeButtonClicked" runat="server" />
	<asp:Button ID="CancelButton" Text="Abbrechen" OnClick="CancelButtonClicked" CausesValidation="false" runat="server" />
</p>
<p><asp:Label ID="ErrorLabel" ForeColor="Red" runat="server" /></p>
</form>
</body>
</html>
