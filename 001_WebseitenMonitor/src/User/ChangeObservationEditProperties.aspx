<%@ Page Language="C#" AutoEventWireup="false" Inherits="WebseitenMonitor.User.ChangeObservationEditProperties" %>
<%@ Register TagPrefix="wsm" Namespace="WebseitenMonitor.Ui.CustomControls" Assembly="WebseitenMonitor" %>
<html>
<head><title>Einstellungen</title></head>
<body>
<form runat="server">
<h3>Einstellungen der &Auml;nderungsbeobachtung</h3>
<table>
	<tr>
		<td>Name:</td>
		<td>
			<asp:TextBox ID="NameTextBox" runat="server" />
			<asp:RequiredFieldValidator ID="NameRequiredFieldValidator" ControlToValidate="NameTextBox" Display="Dynamic" ErrorMessage="Es muss ein Name f&uuml;r den Beobachtungskanal eingegeben werden!" runat="server" />
			<asp:CustomValidator ID="NameCustomValidator" ControlToValidate="NameTextBox" OnServerValidate="ValidateName" Display="Dynamic" runat="server" />
		</td>
	</tr>
	<tr><td colspan="2"><wsm:Fold ID="NameHelpFold" CausesValidation="false" runat="server" /></td></tr>
	<tr>
		<td>Url:</td>
		<td>
			<asp:TextBox ID="UrlTextBox" Columns="60" runat="server" />
			<asp:RequiredFieldValidator ID="UrlRequiredFieldValidator" ControlToValidate="UrlTextBox" Display="Dynamic" ErrorMessage="Es muss eine der Beobachtung zugrunde liegende Url angegeben werden!" runat="server" />
			<asp:CustomValidator ID="UrlCustomValidator" ControlToValidate="UrlTextBox" OnServerValidate="ValidateUrl" Display="Dynamic" runat="server" />
		</td>
	</tr>
	<tr><td colspan="2"><wsm:Fold ID="UrlHelpFold" CausesValidation="false" runat="server" /></td></tr>
	<tr>
		<td>&Uuml;berpr&uuml;fungstiefe:</td>
		<td>
			<asp:TextBox ID="DepthTextBox" Columns="3" runat="server" />
			<asp:RequiredFieldValidator ID="DepthRequiredFieldValidator" ControlToValidate="DepthTextBox" Display="Dynamic" ErrorMessage="Es muss eine &Uuml;berpr&uuml;fungstiefe eingegeben werden!" runat="server" />
			<asp:CustomValidator ID="DepthCustomValidator" ControlToValidate="DepthTextBox" OnServerValidate="ValidateDepth" Display="Dynamic" runat="server" />
		</td>
	</tr>
	<tr><td colspan="2"><wsm:Fold ID="DepthHelpFold" CausesValidation="false" runat="server" /></td></tr>
</table>
<p>
	<asp:Button ID="OkButton" Text="&Uuml;bernehmen" OnClick="OkButtonClicked" runat="server" />
	<asp:Button ID="CancelButton" Text="Abbrechen" OnClick="CancelButtonClicked" CausesValidation="false" runat="server" />
</p>
</form>
</body>
</html>
