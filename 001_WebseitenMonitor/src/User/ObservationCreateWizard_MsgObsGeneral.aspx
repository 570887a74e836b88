<%@ Page Language="C#" AutoEventWireup="false" Inherits="WebseitenMonitor.User.ObservationCreateWizard_MsgObsGeneral" %>
<%@ Register TagPrefix="wsm" Namespace="WebseitenMonitor.Ui.CustomControls" Assembly="WebseitenMonitor" %>
<html>
<head><title>Neuer Beobachtungskanal - Benutzerdefinierte Meldung</title></head>
<body>
<form runat="server">
<h3>Neuer Beobachtungskanal: Art der Erstellung</h3>
<p>
	<asp:RadioButton ID="MsgGuiDrivenChoosenRadioButton" GroupName="MsgObsCreateMode" Text="Graphische Selektion" runat="server" />
	<wsm:Fold ID="GuiDrivenChooseHelpFold" CausesValidation="false" runat="server" /><br>
	<asp:RadioButton ID="MsgExpertChoosenRadioButton" GroupName="MsgObsCreateMode" Text="Expertenmodus" runat="server" />
	<wsm:Fold ID="ExpertModeChooseHelpFold" CausesValidation="false" runat="server" />
</p>
<p>
	<asp:Button ID="CancelButton" Text="Abbrechen" OnClick="CancelButtonClicked" CausesValidation="false" runat="server" />
	<asp:Button ID="BackButton" Text="< Zurück" OnClick="BackButtonClicked" CausesValidation="false" runat="server" />
	<asp:Button ID="ForwardButton" Text="Weiter >" OnClick="ForwardButtonClicked" runat="server" />
</p>
</form>
</body>
</html>
