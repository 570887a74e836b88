<%@ Page Language="C#" AutoEventWireup="false" ValidateRequest="false" Inherits="WebseitenMonitor.User.Test" %>
<html>
<head><title>Test</title></head>
<body>
<form runat="server">
<h3>Benutzerdefinierte Meldung</h3>
<asp:Label ID="urlLabel" Text="Url:" runat="server" /> <asp:TextBox ID="urlTextBox" Columns="80" runat="server" /><br>
<asp:Label ID="regexLabel" Text="Regul&auml;rer Ausdruck:" runat="server" /> <asp:TextBox ID="regexTextBox" Columns="80" runat="server" /><br>
<asp:Label ID="messageTemplateLabel" Text="Meldungsvorlage:" runat="server" /> <asp:TextBox ID="messageTemplateTextBox" Columns="80" runat="server" /><br>
<asp:Button ID="retrieveButton" Text="Meldung bestimmen" OnClick="retrieveUserDefinedMessage" runat="server" />
<p><asp:Label ID="resultLabel" runat="server" /></p>
<h3>Selektion</h3>
<asp:Label ID="urlUserSelectLabel" Text="Url:" runat="server" /> <asp:TextBox ID="urlUserSelectTextBox" Columns="80" runat="server" /><br>
<asp:Label ID="selectionPathLabel" Text="Selektionsbeschreibung:" runat="server" /> <asp:TextBox ID="selectionPathTextBox" Columns="80" runat="server" /><br>
<asp:Button ID="selectButton" Text="Selektieren" OnClick="selectUserSelectedElements" runat="server" />
<p><asp:Label ID="selectionResultLabel" runat="server" /></p>
<h3>Seite protokollieren</h3>
<asp:Label ID="logPageLabel" Text="Url:" runat="server" /> <asp:TextBox ID="logPageTextBox" Columns="80" runat="server" /><br>
<asp:Button ID="logButton" Text="Protokollieren" OnClick="logRetrievedWebPage" runat="server" />
</form>
</body>
</html>
