<%@ Page Language="C#" AutoEventWireup="false" ValidateRequest="false" Inherits="WebseitenMonitor.User.UserDefinedMessageObservationEditProperties" %>
<%@ Register TagPrefix="wsm" Namespace="WebseitenMonitor.Ui.CustomControls" Assembly="WebseitenMonitor" %>
<html>
<head><title>Beobachtungskanal - Einstellungen</title></head>
<body>
<form runat="server">
<h3>Einstellungen des Beobachtungskanals</h3>
<table>
	<tr>
		<td>Name:</td>
		<td>
			<asp:TextBox ID="NameTextBox" Columns="50" runat="server" />
			<wsm:Fold ID="NameHelpFold" CausesValidation="false" runat="server" />
			<asp:RequiredFieldValidator ID="NameRequiredFieldValidator" ControlToValidate="NameTextBox" Display="Dynamic" EnableClientScript="false" ErrorMessage="Es muss ein Name f&uuml;r den Beobachtungskanal eingegeben werden!" runat="server" />
			<asp:CustomValidator ID="NameCustomValidator" ControlToValidate="NameTextBox" OnServerValidate="ValidateName" Display="Dynamic" EnableClientScript="false" runat="server" />
		</td>
	</tr>
	<tr>
		<td>Url:</td>
		<td>
			<asp:TextBox ID="UrlTextBox" Columns="60" runat="server" />
			<wsm:Fold ID="UrlHelpFold" CausesValidation="false" runat="server" />
			<asp:RequiredFieldValidator ID="UrlRequiredFieldValidator" ControlToValidate="UrlTextBox" Display="Dynamic" EnableClientScript="false" ErrorMessage="Es muss eine der Beobachtung zugrunde liegende Url angegeben werden!" runat="server" />
			<asp:CustomValidator ID="UrlCustomValidator" ControlToValidate="UrlTextBox" OnServerValidate="ValidateUrl" Display="Dynamic" EnableClientScript="false" runat="server" />
		</td>
	</tr>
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
	<asp:Button ID="OkButton" Text="OK" OnClick="OkButtonClicked" runat="server" />
	<asp:Button ID="CancelButton" Text="Abbrechen" OnClick="CancelButtonClicked" CausesValidation="false" runat="server" />
	<asp:Button ID="PreviewButton" Text="Vorschau" OnClick="PreviewButtonClicked" runat="server" />
</p>
<p>
	<asp:Label ID="PreviewHeaderLabel" Text="Vorschau:" runat="server" />
	<asp:RadioButton ID="HtmlPreviewRadioButton" GroupName="PreviewMode" Text="Html" AutoPostBack="true" OnCheckedChanged="PreviewModeChanged" runat="server" />
	<asp:RadioButton ID="TextPreviewRadioButton" GroupName="PreviewMode" Text="Text" AutoPostBack="true" OnCheckedChanged="PreviewModeChanged" runat="server" />
</p>
<asp:Label ID="PreviewErrorLabel" ForeColor="#ff0000" runat="server" />
<asp:Label ID="PreviewHtmlLabel" runat="server" />
<asp:TextBox ID="PreviewTextTextBox" TextMode="MultiLine" Rows="15" Columns="80" ReadOnly="true" runat="server" />
</form>
</body>
</html>
