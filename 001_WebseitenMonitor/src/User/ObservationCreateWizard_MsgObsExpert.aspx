<%@ Page Language="C#" AutoEventWireup="false" ValidateRequest="false" Inherits="WebseitenMonitor.User.ObservationCreateWizard_MsgObsExpert" %>
<%@ Register TagPrefix="wsm" Namespace="WebseitenMonitor.Ui.CustomControls" Assembly="WebseitenMonitor" %>
<html>
<head><title>Neuer Beobachtungskanal - Expertenmodus</title></head>
<body>
<form runat="server">
<h3>Neuer Beobachtungskanal: Expertenmodus</h3>
<table>
	<tr>
		<td>Suchmuster aktivieren:</td>
		<td>
			<asp:CheckBox ID="SearchPatternEnabledCheckBox" AutoPostBack="true" OnCheckedChanged="SearchPatternEnableChanged" runat="server" />
			<wsm:Fold ID="SearchPatternEnableHelpFold" CausesValidation="false" runat="server" />
		</td>
	</tr>
	<tr>
		<td>Suchmuster:</td>
		<td>
			<asp:TextBox ID="SearchPatternTextBox" Columns="60" runat="server" />
			<wsm:Fold ID="SearchPatternHelpFold" CausesValidation="false" runat="server" />
			<asp:RequiredFieldValidator ID="SearchPatternRequiredFieldValidator" ControlToValidate="SearchPatternTextBox" Display="Dynamic" EnableClientScript="false" ErrorMessage="Es muss ein Suchmuster eingegeben werden!" runat="server" />
			<asp:CustomValidator ID="SearchPatternCustomValidator" ControlToValidate="SearchPatternTextBox" OnServerValidate="ValidateSearchPattern" Display="Dynamic" EnableClientScript="false" runat="server" />
		</td>
	</tr>
	<tr>
		<td>Meldungsvorlage:</td>
		<td>
			<asp:TextBox ID="MessageTemplateTextBox" Columns="60" runat="server" />
			<wsm:Fold ID="MessageTemplateHelpFold" CausesValidation="false" runat="server" />
			<asp:RequiredFieldValidator ID="MessageTemplateRequiredFieldValidator" ControlToValidate="MessageTemplateTextBox" Display="Dynamic" EnableClientScript="false" ErrorMessage="Es muss eine Meldungsvorlage eingegeben werden!" runat="server" />
			<asp:CustomValidator ID="MessageTemplateCustomValidator" ControlToValidate="MessageTemplateTextBox" OnServerValidate="ValidateMessageTemplate" Display="Dynamic" EnableClientScript="false" runat="server" />
		</td>
	</tr>
	<tr>
		<td>Selektionsbeschreibung:</td>
		<td>
			<asp:TextBox ID="SelectedElementsPositionDescriptorTextBox" Columns="60" runat="server" />
			<wsm:Fold ID="SelectedElementsPositionDescriptorHelpFold" CausesValidation="false" runat="server" />
			<asp:RequiredFieldValidator ID="SelectedElementsPositionDescriptorRequiredFieldValidator" ControlToValidate="SelectedElementsPositionDescriptorTextBox" Display="Dynamic" EnableClientScript="false" ErrorMessage="Es muss eine Selektionsbeschreibung eingegeben werden!" runat="server" />
			<asp:CustomValidator ID="SelectedElementsPositionDescriptorCustomValidator" ControlToValidate="SelectedElementsPositionDescriptorTextBox" OnServerValidate="ValidateSelectedElementsPositionDescriptor" Display="Dynamic" EnableClientScript="false" runat="server" />
		</td>
	</tr>
</table>
<p>
	<asp:Button ID="CancelButton" Text="Abbrechen" OnClick="CancelButtonClicked" CausesValidation="false" runat="server" />
	<asp:Button ID="BackButton" Text="< Zurück" OnClick="BackButtonClicked" CausesValidation="false" runat="server" />
	<asp:Button ID="CreateButton" Text="Erstellen" OnClick="CreateButtonClicked" runat="server" />
</p>
</form>
</body>
</html>
