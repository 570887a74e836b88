<%@ Page Language="C#" AutoEventWireup="false" Inherits="WebseitenMonitor.User.ObservationCreateWizard_ChangeObsGeneral" %>
<%@ Register TagPrefix="wsm" Namespace="WebseitenMonitor.Ui.CustomControls" Assembly="WebseitenMonitor" %>
<html>
<head><title>Neuer Beobachtungskanal</title></head>
<body>
<form runat="server">
<h3>Neuer Beobachtungskanal: &Auml;nderungsbeobachtung</h3>
<table>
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
	<asp:Button ID="CancelButton" Text="Abbrechen" OnClick="CancelButtonClicked" CausesValidation="false" runat="server" />
	<asp:Button ID="BackButton" Text="&lt; Zur&uuml;ck" OnClick="BackButtonClicked" CausesValidation="false" runat="server" />
	<asp:Button ID="CreateButton" Text="Anlegen" OnClick="CreateButtonClicked" runat="server" />
</p>
</form>
</body>
</html>
