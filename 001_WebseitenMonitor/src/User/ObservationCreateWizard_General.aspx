<%@ Page Language="C#" AutoEventWireup="false" Inherits="WebseitenMonitor.User.ObservationCreateWizard_General" %>
<%@ Register TagPrefix="wsm" Namespace="WebseitenMonitor.Ui.CustomControls" Assembly="WebseitenMonitor" %>
<html>
<head><title>Neuer Beobachtungskanal</title></head>
<body>
<form runat="server">
<h3>Neuer Beobachtungskanal: Allgemeines</h3>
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
		<td>Art:</td>
		<td>
			<asp:RadioButton ID="MsgObsChoosenRadioButton" GroupName="KindGroup" Text="Benutzerdefinierte Meldung" runat="server" /><br>
			<asp:RadioButton ID="ChangeObsChoosenRadioButton" GroupName="KindGroup" Text="&Auml;nderungsbeobachtung" runat="server" />
		</td>
	</tr>
	<tr><td colspan="2"><wsm:Fold ID="ChooseKindHelpFold" CausesValidation="false" runat="server" /></td></tr>
</table>
<p>
	<asp:Button ID="CancelButton" Text="Abbrechen" OnClick="CancelButtonClicked" CausesValidation="false" runat="server" />
	<asp:Button ID="ForwardButton" Text="Weiter &gt;" OnClick="ForwardButtonClicked" runat="server" />
</p>
</form>
</body>
</html>
