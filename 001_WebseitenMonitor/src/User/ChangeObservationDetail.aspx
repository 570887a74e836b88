<%@ Page Language="C#" AutoEventWireup="false" Inherits="WebseitenMonitor.User.ChangeObservationDetail" %>
<html>
<head><title>&Auml;nderungsbeobachtung</title></head>
<body>
<form runat="server">
<h3>&Auml;nderungsbeobachtung</h3>
<table>
	<tr><td>Name:</td><td><asp:Label ID="NameLabel" runat="server" /></td></tr>
	<tr><td>Url:</td><td><asp:Label ID="UrlLabel" runat="server" /></td></tr>
	<tr><td>&Uuml;berpr&uuml;fungstiefe:</td><td><asp:Label ID="DepthLabel" runat="server" /></td></tr>
	<tr><td>Letzte &Uuml;berpr&uuml;fung:</td><td><asp:Label ID="DateLabel" runat="server" /></td></tr>
	<tr><td>Zustand:</td><td><asp:Label ID="ChangeStateLabel" runat="server" /></td></tr>
</table>
<p>
	<asp:Button ID="CheckButton" Text="Pr&uuml;fen" OnClick="CheckButtonClicked" runat="server" />
	<asp:Button ID="SettingsButton" Text="Einstellungen" OnClick="SettingsButtonClicked" runat="server" />
	<asp:Button ID="DeleteButton" Text="L&ouml;schen" OnClick="DeleteButtonClicked" runat="server" />
</p>
<p>Anzeigen:
	<asp:CheckBox ID="UnchangedFilter" AutoPostBack="true" OnCheckedChanged="FilterChanged" runat="server" /><asp:Label ID="UnchangedLegendLabel" Text="&nbsp;Unver&auml;ndert&nbsp;" runat="server" />
	<asp:CheckBox ID="ChangedFilter" AutoPostBack="true" OnCheckedChanged="FilterChanged" runat="server" /><asp:Label ID="ChangedLegendLabel" Text="&nbsp;Ver&auml;ndert&nbsp;" runat="server" />
	<asp:CheckBox ID="NewFilter" AutoPostBack="true" OnCheckedChanged="FilterChanged" runat="server" /><asp:Label ID="NewLegendLabel" Text="&nbsp;Neu&nbsp;" runat="server" />
	<asp:CheckBox ID="InvalidMimeTypeFilter" AutoPostBack="true" OnCheckedChanged="FilterChanged" runat="server" /><asp:Label ID="InvalidMimeTypeLegendLabel" Text="&nbsp;Ung&uuml;ltiger MIME-Typ&nbsp;" runat="server" />
	<asp:CheckBox ID="UnretrievableFilter" AutoPostBack="true" OnCheckedChanged="FilterChanged" runat="server" /><asp:Label ID="UnretrievableLegendLabel" Text="&nbsp;Nicht abrufbar&nbsp;" runat="server" />
	<asp:CheckBox ID="NotHashableFilter" AutoPostBack="true" OnCheckedChanged="FilterChanged" runat="server" /><asp:Label ID="NotHashableLegendLabel" Text="&nbsp;Nicht hashbar&nbsp;" runat="server" />
</p>
<% RenderObservedDocumentsTree(); %>
</form>
</body>
</html>
