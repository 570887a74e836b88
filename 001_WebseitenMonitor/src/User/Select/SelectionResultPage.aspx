<%@ Page Language="C#" AutoEventWireup="false" Inherits="WebseitenMonitor.User.Select.SelectionResultPage" %>
<html>
<head><title>Test: Selektionsergebnis</title></head>
<body>
<form runat="server">
Selektionsbeschreibung: <asp:Label ID="selectionStringLabel" runat="server" /><br>
Serverseitige Selektionsbeschreibung: <asp:Label ID="serverSelectionStringLabel" runat="server" /><br>
<asp:Button ID="selectButton" Text="Selektieren" OnClick="selectUserSelectedElements" runat="server" />
<p><asp:Label ID="selectionResultLabel" runat="server" /></p>
</form>
</body>
</html>
